/*
 * Plain data holders for the state of three platforms: a force plate, a dynamic platform and a
 * surge platform. Each base class carries the running state, and its Extended subclass adds limits
 * and raw values by inheritance, so an extended object can be used wherever the base one is
 * expected. Nested objects are created with their owner, so a fresh instance never holds null in
 * those fields.
 */
using UnityEngine;

namespace Solvira.Device.External.DataStructures
{
    /// <summary>
    /// State of the force plate, as the hardware server streams it.
    /// </summary>
    public class StaticVRData
    {
        public bool connected;
        public bool started;
        public Vector2 cop;
        public float weight;
        public bool hasConsistantWeight;
    }

    public class StaticVRExtendedData : StaticVRData
    {
        public Vector2 cop_real;
        public Vector2 size;
        public float minimalWeight;
        public AdditionalData additionnalData = new AdditionalData();

        public class AdditionalData
        {
            public bool dualFoot;
            public FootData leftFoot = new FootData();
            public FootData rightFoot = new FootData();

            public class FootData
            {
                public Vector2 cop;
            }
        }
    }

    /// <summary>
    /// State of the dynamic platform, as the hardware server streams it.
    /// </summary>
    public class MotionVRData
    {
        public bool connected;
        public bool started;
        public bool initializing;
        public bool initialized;
        public bool isFlexibleMode;
        public bool emergencyStop;
        /// <summary>
        /// A field-only class, separate from Solvira.Device.External.Platform.LogicalModifiers,
        /// which has properties and a constructor; moving values between the two means copying each
        /// axis.
        /// </summary>
        public LogicalModifiers logicalModifiers = new LogicalModifiers();

        public class LogicalModifiers
        {
            public float pitch;
            public float roll;
            public float heave;
        }
    }

    public class MotionVRExtendedData : MotionVRData
    {
        public float max_pitch_amplitude;
        public float max_roll_amplitude;
        public float max_heave_amplitude;
        /// <summary>
        /// Seven factors, one global and one per direction; all are zero until set.
        /// </summary>
        public AmplitudeFactors amplitudeFactors = new AmplitudeFactors();

        public class AmplitudeFactors
        {
            public float global;
            public float front;
            public float rear;
            public float left;
            public float right;
            public float top;
            public float bottom;
        }
    }

    /// <summary>
    /// State of the surge platform, as the hardware server streams it.
    /// </summary>
    public class MotionVRPlusData
    {
        public bool connected;
        public bool started;
        public bool powered;
        public bool initializing;
        public float surge;
        public float speed;
    }

    /// <summary>
    /// Adds the two limits to the surge and speed values inherited from MotionVRPlusData.
    /// </summary>
    public class MotionVRPlusExtendedData : MotionVRPlusData
    {
        public float max_surge_amplitude;
        public float max_speed_amplitude;
    }
}
