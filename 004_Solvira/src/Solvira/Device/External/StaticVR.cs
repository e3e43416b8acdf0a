using System.Linq;
using UnityEngine;
using Solvira.Device.External.DataStructures;

namespace Solvira.Device.External
{
    /// <summary>
    /// Static Virtual Reality class helper for forceplate usage.
    /// It manages the handle for manipulating forceplates from Unity.
    /// </summary>
    public static class StaticVR
    {
        /// <summary>
        /// Fraction of patient height used by GetRealCoG; see the worked example there.
        /// </summary>
        public const float PatientCoGCoefficient = 0.5527f;
        /// <returns>Returns an instance of the extended data on the current device.</returns>
        public static StaticVRExtendedData GetExtendedData() => ExternalDeviceManager.Instance?.staticVRData ?? new StaticVRExtendedData();

        /// <returns>Returns an instance of the static data on the current device.</returns>
        public static StaticVRData GetData() => ExternalDeviceManager.Instance?.staticVRData ?? new StaticVRData();

        /// <returns>Returns a boolean telling whether or not the forceplate is connected to the external server.</returns>
        [System.Obsolete("Use IsConnected instead !")]
        public static bool IsFound() => IsConnected();

        /// <returns>Returns a boolean telling whether or not the forceplate is connected to the external server.</returns>
        public static bool IsConnected() => GetData().connected;

        /// <returns>Returns a boolean telling whether or not the forceplate is started and available from unity.</returns>
        [System.Obsolete("Use IsStarted instead !")]
        public static bool IsReady() => IsStarted();

        /// <returns>Returns a boolean telling whether or not the forceplate is started and available from unity.</returns>
        public static bool IsStarted() => GetData().started;

        /// <returns>Returns the device data Centre Of Pressure</returns>
        public static Vector2 GetCoP() => GetData().cop;

        /// <returns>Returns the device extended data real Centre Of Pressure</returns>
        public static Vector2 GetRealCoP() => GetExtendedData().cop_real;

        /// <summary>
        /// Puts the real CoP on x and z and the height term on y. For height 1.8: 1000*1.8*0.5527 =
        /// 994.86; with |CoP| = 100, y = sqrt(994.86² - 100²) ≈ 989.8. If |CoP| exceeds the first
        /// term, Mathf.Sqrt of a negative value gives NaN.
        /// </summary>
        public static Vector3 GetRealCoG(float patientHeight)
        {
            Vector2 cop = GetRealCoP();

            return new Vector3(
                cop.x,
                Mathf.Sqrt(Mathf.Pow(1000 * patientHeight * PatientCoGCoefficient, 2) - Mathf.Pow(cop.magnitude, 2)),
                cop.y
            );
        }
        /// <returns>Returns the device data weight in kilograms</returns>
        public static float GetWeight() => GetData().weight;

        /// <returns>Returns a boolean telling if the weight sensors are working together.</returns>
        public static bool HasConsistentWeight() => GetData().hasConsistantWeight;

        /// <returns>Returns a boolean telling if the device's weight reaches the minimal weight.</returns>
        public static bool HasMinimalWeight() => GetWeight() >= GetExtendedData().minimalWeight;

        /// <returns>Returns the size of the forceplate scanning zone in milimeters</returns>
        public static Vector2 GetSize() => GetExtendedData().size;

        #region Additional data

        public static bool IsADualPlateSystem() => GetExtendedData().additionnalData.dualFoot;

        /// <summary>
        /// Returns null on a single-plate system, so callers must check before use.
        /// </summary>
        public static StaticVRExtendedData.AdditionalData.FootData GetLeftFootData()
        {
            if (GetExtendedData().additionnalData.dualFoot)
                return GetExtendedData().additionnalData.leftFoot;

            return null;
        }

        public static StaticVRExtendedData.AdditionalData.FootData GetRightFootData()
        {
            if (GetExtendedData().additionnalData.dualFoot)
                return GetExtendedData().additionnalData.rightFoot;

            return null;
        }
        #endregion

        /// <summary>
        /// Goes through Send, so it is dropped without error while communication is not
        /// established.
        /// </summary>
        public static void Tare() => ExternalDeviceManager.SendToServer("StaticVR.Tare");

        #region Convertion

        /// <summary>
        /// Both conversions scale each axis separately by half the plate size. With size (400,
        /// 600), relative (0.5, -1) gives real (100, -300), and back. A zero size component makes
        /// ToRelativeCoP divide by zero.
        /// </summary>
        public static class Convert
        {
            /// <param name="cop">The wanted CoP in Unity scale [-1;1]</param>
            /// <returns>Returns a CoP in the real scale [-SizeX/2;SizeX/2]</returns>
            public static Vector2 ToRealCoP(Vector2 cop) => cop * StaticVR.GetSize() / 2;

            /// <param name="real_cop">The wanted CoP in the real scale [-SizeX/2;SizeX/2]</param>
            /// <returns>Returns a CoP in Unity scale [-1;1]</returns>
            public static Vector2 ToRelativeCoP(Vector2 real_cop) => real_cop * 2 / StaticVR.GetSize();
        }

        #endregion
    }
}
