/*
 * Keeps device, room and research settings as one lazily created shared instance. Reading
 * Singleton runs LoadFromFile, which asks FileLoader to import the settings; if that reports
 * failure, it builds defaults and saves them through FileLoader. The static device getters read
 * through Singleton, and ToDeviceDetectorOutput turns their results into a small JSON string.
 * Devices stores names as strings and turns them into enums only when asked.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;
using Solvira.Utility;
using static Solvira.PatientManager.Settings.DeviceSettings;

namespace Solvira.PatientManager.Settings
{
    [Serializable]
    public class DeviceSettings
    {
        [NonSerialized] private static DeviceSettings _singleton;
        public static DeviceSettings Singleton
        {
            get
            {
                // Every read calls LoadFromFile, but that only does work while _singleton is null.
                // The first read loads or creates the instance, later reads get the cached one,
                // and assigning null makes the next read load again.
                LoadFromFile();
                return _singleton;
            }
            set => _singleton = value;
        }

        public Devices devices;
        public Room room;
        public Research research;

        internal static void LoadFromFile()
        {
            if (_singleton == null)
            {
                // try to load current device settings from file
                if (FileLoader.ImportDeviceSettings(true))
                {
                    // This branch reads _singleton straight away, so a successful import must
                    // already have assigned it, for example through the Singleton setter.
                    SolviraPackageDebug.Log("Settings imported !", _singleton.ToString(), "DeviceSettings");
                }
                else
                {
                    // else, load from default
                    _singleton = new DeviceSettings();
                    SolviraPackageDebug.Log("Settings created from default !", _singleton.ToString(), "DeviceSettings");
                    // save DeviceSettings file
                    FileLoader.SaveDeviceSettings();
                }
            }
        }

        public DeviceSettings()
        {
            devices = new Devices();
            room = new Room();
            research = new Research();
        }

        public static ForcePlateDevice GetForcePlateDevice()
        {
            // The null-conditional chain returns NONE when the instance or its devices block is
            // null, instead of throwing.
            return Singleton?.devices?.GetForcePlateDevice() ?? ForcePlateDevice.NONE;
        }

        public static DynamicPlatformDevice GetDynamicPlatformDevice()
        {
            return Singleton?.devices?.GetDynamicPlatformDevice() ?? DynamicPlatformDevice.NONE;
        }

        public string ToDeviceDetectorOutput()
        {
            // Uses the static getters, so it reports the shared instance's devices, not this
            // object's. For KFORCE_PLATES and MOTIONVR it returns
            // {"devices":{"forcePlate":"kforce_plates", "dynamicPlatform":"motionvr"}}.
            string forcePlateDeviceName = GetForcePlateDevice().ToString().ToLowerInvariant();
            string dynamicPlatformDeviceName = GetDynamicPlatformDevice().ToString().ToLowerInvariant();
            return "{\"devices\":{\"forcePlate\":\"" + forcePlateDeviceName + "\", \"dynamicPlatform\":\"" + dynamicPlatformDeviceName + "\"}}";
        }

        public override string ToString()
        {
            return " - SteeringWheel: " + devices.GetSteeringWheelDevice().ToString() + "\n - ForcePlateDevice: " +
                   devices.GetForcePlateDevice().ToString() + "\n - DynamicPlatformDevice: " +
                   devices.GetDynamicPlatformDevice().ToString();
        }

        #region *** TARE ***

        private static string tareFilePath = "C:/Solvira/Settings/tare.config";

        #endregion

        #region *** NESTED CLASS ***

        [Serializable]
        public class Devices
        {
            /// <summary>
            /// With JsonRequired, Newtonsoft fails deserialization when one of these keys is
            /// missing. Each getter below passes EnumParser the enum value that matches the field's
            /// initial string.
            /// </summary>
            [SerializeField] [JsonProperty] [JsonRequired] public string steeringWheel = "thrustmaster_t150";
            [SerializeField] [JsonProperty] [JsonRequired] public string forcePlate = "kforce_plates";
            [SerializeField] [JsonProperty] [JsonRequired] public string dynamicPlatform = "motionvr";

            public SteeringWheelDevice GetSteeringWheelDevice()
            {
                return EnumParser.Parse(steeringWheel, SteeringWheelDevice.THRUSTMASTER_T150);
            }

            public ForcePlateDevice GetForcePlateDevice()
            {
                return EnumParser.Parse(forcePlate, ForcePlateDevice.KFORCE_PLATES);
            }

            public DynamicPlatformDevice GetDynamicPlatformDevice()
            {
                return EnumParser.Parse(dynamicPlatform, DynamicPlatformDevice.MOTIONVR);
            }
        }

        [Serializable]
        public class Room
        {
            public float ceilingHeight = -1;
        }

        [Serializable]
        public class Research
        {
            public string researchImpulsionDevice = "";
        }

        #endregion
    }
}
