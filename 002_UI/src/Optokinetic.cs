/*
 * Spins OptoEnvironment each frame by rotationSpeed times deltaTime, around its local up axis when
 * horizontal and its local left axis otherwise. Start and stop show or hide the environment and
 * set the static flags that Update reads.
 */
using UnityEngine;

public class Optokinetic : MonoBehaviour
{
    private static float rotationSpeed = 10f;
    private static bool isHorizontal = true;
    private static bool isRotating = true;

    public static Optokinetic Instance = null;

    public Transform OptoEnvironment;

    private void Awake() {
        if (Instance == null) {
            Instance = this;
        } else {
            Destroy(this);
        }
    }

    private void Update() {
        if (isRotating) {
            if (isHorizontal) {
                OptoEnvironment.Rotate(Vector3.up, rotationSpeed * Time.deltaTime);
            } else {
                OptoEnvironment.Rotate(Vector3.left, rotationSpeed * Time.deltaTime);
            }
        }
    }

    public void StartRotation(bool horizontal, bool reversed) {
        OptoEnvironment.gameObject.SetActive(true);
        isHorizontal = horizontal;
        // The sign is taken from the magnitude, so repeated calls never flip the direction: with a
        // speed of 10, reversed gives 10 and not reversed gives -10.
        rotationSpeed = reversed ? Mathf.Abs(rotationSpeed) : -Mathf.Abs(rotationSpeed);
        isRotating = true;
    }

    public void StopRotation() {
        OptoEnvironment.gameObject.SetActive(false);
        isRotating = false;
    }
}
