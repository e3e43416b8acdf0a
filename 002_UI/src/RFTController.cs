/*
 * Every frame, including in edit mode, shows the room pivot only during the RFT exercise, tilts it
 * by the environment tilt, and shows the room matching the selected environment.
 */
using UnityEngine;

[ExecuteAlways]
public class RFTController : MonoBehaviour
{
    public Transform RoomPivot;
    public GameObject Room_Box;
    public GameObject Room_BedRoom;

    private void Update()
    {
        RoomPivot.gameObject.SetActiveIfNeeded(Variables.Exercise == Exercise.RFT);
        RoomPivot.localEulerAngles = -Vector3.forward * Variables.RFT.EnvironmentTilt;
        Room_Box.SetActiveIfNeeded(Variables.RFT.Environment == RFTEnvironment.Box);
        Room_BedRoom.SetActiveIfNeeded(Variables.RFT.Environment == RFTEnvironment.Bedroom);
    }
}
