// Stand-in for the OpenVR API of the SteamVR plug-in (openvr_api.cs): OpenVR.System and its tracked
// devices. There is no runtime here: the host or a test installs a CVRSystem and describes the
// simulated devices with the stand-in methods below; changes raise SteamVR_Events as SteamVR does.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Valve.VR
{
    public enum ETrackedDeviceClass
    {
        Invalid = 0,
        HMD = 1,
        Controller = 2,
        GenericTracker = 3
    }

    public enum ETrackedDeviceProperty
    {
        Prop_SerialNumber_String,
        Prop_RenderModelName_String,
        Prop_HardwareRevision_String
    }

    public enum ETrackedPropertyError
    {
        TrackedProp_Success = 0,
        TrackedProp_BufferTooSmall,
        TrackedProp_UnknownProperty,
        TrackedProp_InvalidDevice,
        TrackedProp_InvalidOperation
    }

    public enum ETrackedControllerRole
    {
        Invalid = 0,
        LeftHand = 1,
        RightHand = 2
    }

    public enum ETrackingUniverseOrigin
    {
        TrackingUniverseStanding = 1
    }

    /// <summary>A 3x4 row-major pose matrix in OpenVR's right-handed space (metres; -Z forward).</summary>
    public struct HmdMatrix34_t
    {
        public float m0, m1, m2, m3;
        public float m4, m5, m6, m7;
        public float m8, m9, m10, m11;
    }

    /// <summary>The pose of one tracked device.</summary>
    public struct TrackedDevicePose_t
    {
        public HmdMatrix34_t mDeviceToAbsoluteTracking;
        public bool bPoseIsValid;
        public bool bDeviceIsConnected;
    }

    /// <summary>Entry point of the OpenVR API.</summary>
    public static partial class OpenVR
    {
        public const uint k_unMaxTrackedDeviceCount = 64;
        public const uint k_unTrackedDeviceIndexInvalid = 0xFFFFFFFF;

        /// <summary>Null while no runtime is running. Stand-in: the host or a test sets it.</summary>
        public static CVRSystem System { get; set; }
    }

    /// <summary>The tracked devices of the VR system (here simulated, one slot per device index).</summary>
    public partial class CVRSystem
    {
        /// <summary>One device slot.</summary>
        private sealed class Device
        {
            public ETrackedDeviceClass deviceClass;
            public ETrackedControllerRole role;
            public bool connected;
            public TrackedDevicePose_t pose;
            public readonly Dictionary<ETrackedDeviceProperty, string> strings = new Dictionary<ETrackedDeviceProperty, string>();
        }

        private readonly Device[] m_Devices = new Device[OpenVR.k_unMaxTrackedDeviceCount];

        private Device Get(uint index) => index < m_Devices.Length ? m_Devices[index] : null;

        public ETrackedDeviceClass GetTrackedDeviceClass(uint unDeviceIndex) => Get(unDeviceIndex)?.deviceClass ?? ETrackedDeviceClass.Invalid;

        public bool IsTrackedDeviceConnected(uint unDeviceIndex) => Get(unDeviceIndex)?.connected ?? false;

        /// <summary>
        /// Copies a string property into <paramref name="pchValue"/>; returns the buffer size it
        /// needs (length + 1 for the terminator). A buffer of <paramref name="unBufferSize"/> too
        /// small gives TrackedProp_BufferTooSmall and leaves the builder unchanged.
        /// </summary>
        public uint GetStringTrackedDeviceProperty(uint unDeviceIndex, ETrackedDeviceProperty prop, StringBuilder pchValue, uint unBufferSize, ref ETrackedPropertyError pError)
        {
            Device device = Get(unDeviceIndex);
            if (device == null)
            {
                pError = ETrackedPropertyError.TrackedProp_InvalidDevice;
                return 0;
            }
            if (!device.strings.TryGetValue(prop, out string value))
            {
                pError = ETrackedPropertyError.TrackedProp_UnknownProperty;
                return 0;
            }
            uint needed = (uint)value.Length + 1;
            if (pchValue == null || needed > unBufferSize)
            {
                pError = ETrackedPropertyError.TrackedProp_BufferTooSmall;
                return needed;
            }
            pchValue.Clear();
            pchValue.Append(value);
            pError = ETrackedPropertyError.TrackedProp_Success;
            return needed;
        }

        /// <summary>Index of the connected controller holding the role, or k_unTrackedDeviceIndexInvalid.</summary>
        public uint GetTrackedDeviceIndexForControllerRole(ETrackedControllerRole unDeviceType)
        {
            for (uint i = 0; i < m_Devices.Length; i++)
            {
                Device device = m_Devices[i];
                if (device != null && device.connected && unDeviceType != ETrackedControllerRole.Invalid && device.role == unDeviceType)
                {
                    return i;
                }
            }
            return OpenVR.k_unTrackedDeviceIndexInvalid;
        }

        /// <summary>Fills the array (one entry per device index) with the current poses.</summary>
        public void GetDeviceToAbsoluteTrackingPose(ETrackingUniverseOrigin eOrigin, float fPredictedSecondsToPhotonsFromNow, TrackedDevicePose_t[] pTrackedDevicePoseArray)
        {
            for (int i = 0; i < pTrackedDevicePoseArray.Length; i++)
            {
                Device device = i < m_Devices.Length ? m_Devices[i] : null;
                TrackedDevicePose_t pose = device?.pose ?? default;
                pose.bDeviceIsConnected = device != null && device.connected;
                pose.bPoseIsValid = pose.bDeviceIsConnected && pose.bPoseIsValid;
                pTrackedDevicePoseArray[i] = pose;
            }
        }

        // ---- Stand-in: the host or a test describes the simulated devices ----

        /// <summary>
        /// Puts a device in a slot (disconnected until SetConnected): its class, controller role and
        /// string properties (a null value leaves a property unset).
        /// </summary>
        public void SetDevice(uint index, ETrackedDeviceClass deviceClass, string serialNumber, string renderModelName, string hardwareRevision = null, ETrackedControllerRole role = ETrackedControllerRole.Invalid)
        {
            Device device = m_Devices[index] ??= new Device();
            device.deviceClass = deviceClass;
            device.role = role;
            SetStringProperty(index, ETrackedDeviceProperty.Prop_SerialNumber_String, serialNumber);
            SetStringProperty(index, ETrackedDeviceProperty.Prop_RenderModelName_String, renderModelName);
            SetStringProperty(index, ETrackedDeviceProperty.Prop_HardwareRevision_String, hardwareRevision);
        }

        /// <summary>Sets (or, with null, removes) a string property of a device placed by SetDevice.</summary>
        public void SetStringProperty(uint index, ETrackedDeviceProperty prop, string value)
        {
            Device device = m_Devices[index];
            if (value == null)
            {
                device.strings.Remove(prop);
            }
            else
            {
                device.strings[prop] = value;
            }
        }

        /// <summary>Connects or disconnects a device; a change raises SteamVR_Events.DeviceConnected, then NewPoses.</summary>
        public void SetConnected(uint index, bool connected)
        {
            Device device = m_Devices[index];
            if (device.connected == connected)
            {
                return;
            }
            device.connected = connected;
            SteamVR_Events.DeviceConnected.Send((int)index, connected);
            SendPoses();
        }

        /// <summary>Sets a device's pose in the engine's space (tracking-space metres), then raises NewPoses.</summary>
        public void SetPose(uint index, Vector3 position, Quaternion rotation, bool valid = true)
        {
            Device device = m_Devices[index];
            device.pose.mDeviceToAbsoluteTracking = new SteamVR_Utils.RigidTransform(position, rotation).ToHmdMatrix34();
            device.pose.bPoseIsValid = valid;
            SendPoses();
        }

        /// <summary>Raises SteamVR_Events.NewPoses with the current poses, as SteamVR does each frame.</summary>
        public void SendPoses()
        {
            TrackedDevicePose_t[] poses = new TrackedDevicePose_t[OpenVR.k_unMaxTrackedDeviceCount];
            GetDeviceToAbsoluteTrackingPose(ETrackingUniverseOrigin.TrackingUniverseStanding, 0f, poses);
            SteamVR_Events.NewPoses.Send(poses);
        }
    }
}
