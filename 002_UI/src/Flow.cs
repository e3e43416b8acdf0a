/*
 * Starts and stops the chunk scrolling that FlowScrolling performs. It shows or hides the spawner,
 * sets the spawner's z scale to choose a direction, and sets the static flag that
 * FlowScrolling.LateUpdate reads every frame.
 */
using UnityEngine;

public class Flow : MonoBehaviour
{
    public static float scrollingSpeed = 10f;
    public static bool isScrolling = true;

    public static Flow Instance = null;

    private void Awake() {
        if (Instance == null) {
            Instance = this;
        } else {
            Destroy(this);
        }
    }

    public void StartScrolling(bool forward) {
        FlowScrolling.instance.Spawner.gameObject.SetActive(true);
        // A z scale of -1 mirrors the spawner's local space, so the same positive local z step in
        // LateUpdate moves chunks the other way.
        FlowScrolling.instance.Spawner.localScale = forward ? new Vector3(1, 1, -1) : new Vector3(1, 1, 1);
        isScrolling = true;
    }

    public void StopScrolling() {
        isScrolling = false;
        FlowScrolling.instance.Spawner.gameObject.SetActive(false);
    }
}
