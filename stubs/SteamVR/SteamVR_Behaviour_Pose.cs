// Stand-in for the SteamVR plug-in: SteamVR_Behaviour_Pose, which keeps its Transform on the pose of
// the controller that holds the hand role of its input source (read from OpenVR.System each frame).
using UnityEngine;

namespace Valve.VR
{
    /// <summary>Follows the left or right hand controller.</summary>
    public partial class SteamVR_Behaviour_Pose : MonoBehaviour
    {
        public SteamVR_Input_Sources inputSource;

        /// <summary>The device index of the controller for the input source, or -1 when there is none.</summary>
        public int GetDeviceIndex()
        {
            CVRSystem system = OpenVR.System;
            if (system == null)
            {
                return -1;
            }
            ETrackedControllerRole role = inputSource == SteamVR_Input_Sources.LeftHand ? ETrackedControllerRole.LeftHand
                : inputSource == SteamVR_Input_Sources.RightHand ? ETrackedControllerRole.RightHand
                : ETrackedControllerRole.Invalid;
            uint index = system.GetTrackedDeviceIndexForControllerRole(role);
            return index == OpenVR.k_unTrackedDeviceIndexInvalid ? -1 : (int)index;
        }

        /// <summary>True while that controller is connected and its pose is tracked.</summary>
        public bool isValid => TryGetPose(out _);

        private bool TryGetPose(out TrackedDevicePose_t pose)
        {
            pose = default;
            int index = GetDeviceIndex();
            if (index < 0)
            {
                return false;
            }
            TrackedDevicePose_t[] poses = new TrackedDevicePose_t[index + 1];
            OpenVR.System.GetDeviceToAbsoluteTrackingPose(ETrackingUniverseOrigin.TrackingUniverseStanding, 0f, poses);
            pose = poses[index];
            return pose.bDeviceIsConnected && pose.bPoseIsValid;
        }

        private void Update()
        {
            if (!TryGetPose(out TrackedDevicePose_t devicePose))
            {
                return;
            }
            SteamVR_Utils.RigidTransform pose = new SteamVR_Utils.RigidTransform(devicePose.mDeviceToAbsoluteTracking);
            transform.localPosition = pose.pos;
            transform.localRotation = pose.rot;
        }
    }
}
