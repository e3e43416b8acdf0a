// Stand-in for the SteamVR plug-in: SteamVR_TrackedObject (keeps its Transform on the pose of one
// device index, from SteamVR_Events.NewPoses) and SteamVR_PlayArea (the tracking-space root).
using System;
using UnityEngine;

namespace Valve.VR
{
    /// <summary>Moves its object to the pose of device <see cref="index"/> each time new poses arrive.</summary>
    public partial class SteamVR_TrackedObject : MonoBehaviour
    {
        public enum EIndex
        {
            None = -1,
            Hmd = 0,
            Device1, Device2, Device3, Device4, Device5, Device6, Device7, Device8,
            Device9, Device10, Device11, Device12, Device13, Device14, Device15, Device16
        }

        public EIndex index = EIndex.None;

        private void OnEnable()
        {
            SteamVR_Events.NewPoses.Listen(OnNewPoses);
        }

        private void OnDisable()
        {
            SteamVR_Events.NewPoses.Remove(OnNewPoses);
        }

        private void OnNewPoses(TrackedDevicePose_t[] poses)
        {
            if (index == EIndex.None)
            {
                return;
            }
            int i = (int)index;
            if (poses.Length <= i || !poses[i].bDeviceIsConnected || !poses[i].bPoseIsValid)
            {
                return;
            }
            SteamVR_Utils.RigidTransform pose = new SteamVR_Utils.RigidTransform(poses[i].mDeviceToAbsoluteTracking);
            transform.localPosition = pose.pos;
            transform.localRotation = pose.rot;
        }

        /// <summary>Follows another device index (ignored if out of range).</summary>
        public void SetDeviceIndex(int index)
        {
            if (Enum.IsDefined(typeof(EIndex), index))
            {
                this.index = (EIndex)index;
            }
        }
    }

    /// <summary>The root of the tracking space (the camera rig); tracked content lives under it.</summary>
    public partial class SteamVR_PlayArea : MonoBehaviour
    {
    }
}
