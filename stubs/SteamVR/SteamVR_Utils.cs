// Stand-in for the SteamVR plug-in: SteamVR_Utils.RigidTransform, the conversion between OpenVR's
// right-handed pose matrices and the engine's left-handed position and rotation.
using UnityEngine;

namespace Valve.VR
{
    public static partial class SteamVR_Utils
    {
        /// <summary>A position and rotation in the engine's space.</summary>
        public partial struct RigidTransform
        {
            public Vector3 pos;
            public Quaternion rot;

            public RigidTransform(Vector3 pos, Quaternion rot)
            {
                this.pos = pos;
                this.rot = rot;
            }

            /// <summary>
            /// From an OpenVR matrix: the Z axis is mirrored (OpenVR looks along -Z, right-handed),
            /// so the rotation is S·R·S with S = diag(1, 1, -1) and z of the position is negated.
            /// </summary>
            public RigidTransform(HmdMatrix34_t pose)
            {
                Vector3 up = new Vector3(pose.m1, pose.m5, -pose.m9);
                Vector3 forward = new Vector3(-pose.m2, -pose.m6, pose.m10);
                pos = new Vector3(pose.m3, pose.m7, -pose.m11);
                rot = Quaternion.LookRotation(forward, up);
            }

            /// <summary>Back to an OpenVR matrix (the inverse of the constructor above).</summary>
            public HmdMatrix34_t ToHmdMatrix34()
            {
                Vector3 right = rot * Vector3.right;
                Vector3 up = rot * Vector3.up;
                Vector3 forward = rot * Vector3.forward;
                return new HmdMatrix34_t
                {
                    m0 = right.x, m1 = up.x, m2 = -forward.x, m3 = pos.x,
                    m4 = right.y, m5 = up.y, m6 = -forward.y, m7 = pos.y,
                    m8 = -right.z, m9 = -up.z, m10 = forward.z, m11 = -pos.z
                };
            }
        }
    }
}
