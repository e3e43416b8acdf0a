/*
 * Fills the Text on this object with build data from Projects.GetProject(): either the UDI or the
 * version written as v followed by x.y.z. It does nothing if there is no Text or no build data.
 */
using UnityEngine;
using UnityEngine.UI;
using Solvira.Tools;

public class InformationDisplay : MonoBehaviour
{
    [SerializeField] private bool UDI;
    [SerializeField] private bool version;

    private Text target;

    private void Start() {
        target = GetComponent<Text>();
        BuildData buildData = Projects.GetProject().buildData;
        if (target == null) {
            return;
        }
        if (buildData == null) {
            return;
        }
        if (UDI) {
            target.text = buildData.UDI;
        }
        // If both flags are set, the version is assigned second and replaces the UDI.
        if (version) {
            target.text = "v" + buildData.version.x + "." + buildData.version.y + "." + buildData.version.z;
        }
    }
}
