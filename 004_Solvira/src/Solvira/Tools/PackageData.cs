/*
 * Holds serializable per-project settings: verbosity flags, recentering defaults, screen-mode
 * camera values, console and FPS-panel keys, shortcut sprites per language, and platform usage and
 * limits. FPSCounterPanel reads FPSPanel_KeyCode from this data through the project. Nested
 * serializable classes carry default calibration values for static force platforms and motion
 * platforms. Each subclass constructor runs its base constructor first and then overwrites the
 * values it needs, so the base values remain wherever a subclass does not override them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Solvira.Device.External.Platform;

namespace Solvira.Tools
{
    [Serializable]
    public class PackageData
    {
        public bool global_verbose;
        public bool recenter_ForcedHeight;
        public bool MirrorView_AllowScreenCamera;
        public bool tracker_verbose;
        public Usage forceMesurementPlatform_usage;

        /// <summary>
        /// The nullable floats default to null rather than zero, unlike the non-nullable fields,
        /// which take explicit defaults further down.
        /// </summary>
        public float? forceMesurementPlatform_smoothness;
        public float? forceMesurementPlatform_minimalWeight;
        public float? forceMesurementPlatform_sensitivity;
        public bool forceMesurementPlatform_verbose;
        public Usage dynamicPlatform_usage;
        public Usage dynamicPlatform_surgeUsage;
        public bool dynamicPlatform_allowFlexibleModeOption;
        public bool dynamicPlatform_allowManualControlOption;
        public bool dynamicPlatform_verbose;
        public float? dynamicPlatform_maxSurgeAmplitude;
        public float? dynamicPlatform_maxSurgeSpeed;

        public bool platforms_analysisVerbose;

        /// <summary>
        /// Returns the French list when the current language is FR and the English list otherwise.
        /// A null list is replaced by a new empty list stored in its field, so this getter never
        /// returns null, and items added to the result stay in that field.
        /// </summary>
        public List<Sprite> shortcuts_sprites
        {
            get
            {
                if (PatientManager.Settings.CommonSettings.GetLanguage() == PatientManager.Settings.Language.FR)
                {
                    if (shortcuts_sprites_FR == null) { shortcuts_sprites_FR = new List<Sprite>(); }
                    return shortcuts_sprites_FR;
                }
                else
                {
                    if (shortcuts_sprites_EN == null) { shortcuts_sprites_EN = new List<Sprite>(); }
                    return shortcuts_sprites_EN;
                }
            }
        }

        public KeyCode console_keycode = KeyCode.Quote;
        public bool recenter_FromParentTransform = true;
        public Vector3 recenter_BasePosition = Vector3.zero;
        public Vector3 recenter_BaseRotation = Vector3.zero;
        public KeyCode recenter_KeyCode = KeyCode.C;
        public bool shortcuts_displayShortcutPanel = true;
        public List<Sprite> shortcuts_sprites_FR = new List<Sprite>();
        public List<Sprite> shortcuts_sprites_EN = new List<Sprite>();
        public bool screenMode_AllowScreeenMode = true;
        /// <summary>
        /// This value determine the height of the camera when player stand up.
        /// </summary>
        public float screenMode_DefaultHeight = 1.7f;
        /// <summary>
        /// This value determine the camera field of view when player stand up.
        /// </summary>
        public float screenMode_FieldOfView = 60f;
        public bool FPSPanel_AllowPanelDisplay = true;
        public KeyCode FPSPanel_KeyCode = KeyCode.F;
        public bool limitedSession_AllowSessionDuration = true;
        public bool tracker_enabled = true;
        public bool platforms_AllowMainPanel = true;
        public bool platforms_AllowSubPanel = true;


        /// <summary>
        /// The base for static platform settings, with size and spacing both zero until a subclass
        /// sets them.
        /// </summary>
        [Serializable]
        public class StaticVRSetting
        {
            public Vector2 platformSize;
            public Vector2 platformSpace;

            public StaticVRSetting()
            {
                platformSize = Vector2.zero;
                platformSpace = Vector2.zero;

            }
        }

        [Serializable]
        public class StaticVRSetting_KInvent : StaticVRSetting
        {
            public Vector2 coefficent;

            /// <summary>
            /// The base constructor zeroes the fields first, then this constructor sets size 123 by
            /// 238, spacing 244 by 0, and a coefficient of 1 on both axes.
            /// </summary>
            public StaticVRSetting_KInvent() : base()
            {
                platformSize = new Vector2(123f, 238f);
                platformSpace = new Vector2(244f, 0f);
                coefficent = new Vector2(1f, 1f);
            }
        }

        [Serializable]
        public class StaticVRSetting_AMTI : StaticVRSetting
        {
            /// <summary>
            /// Adds nothing, so both vectors stay at the base zeros.
            /// </summary>
            public StaticVRSetting_AMTI() : base()
            {

            }
        }

        [Serializable]
        public class MotionVRSettings
        {
            public float maxPitchAmplitude;
            public float maxRollAmplitude;
            public float maxHeaveAmplitude;
            public float factorGlobal;
            public float factorFront;
            public float factorRear;
            public float factorLeft;
            public float factorRight;
            public float factorTop;
            public float factorBottom;

            /// <summary>
            /// All amplitude limits start at zero and every factor, including the global one, at
            /// 0.25; the subclasses below change only some of these.
            /// </summary>
            public MotionVRSettings()
            {
                maxPitchAmplitude = 0f;
                maxRollAmplitude = 0f;
                maxHeaveAmplitude = 0f;
                factorGlobal = 0.25f;
                factorFront = 0.25f;
                factorRear = 0.25f;
                factorLeft = 0.25f;
                factorRight = 0.25f;
                factorTop = 0.25f;
                factorBottom = 0.25f;
            }
        }

        [Serializable]
        public class MotionVRSettings_MotionVR : MotionVRSettings
        {
            /// <summary>
            /// Raises the pitch and roll limits to 24 and heave to 15, keeping every factor at
            /// 0.25.
            /// </summary>
            public MotionVRSettings_MotionVR() : base()
            {
                maxPitchAmplitude = 24f;
                maxRollAmplitude = 24f;
                maxHeaveAmplitude = 15f;
            }
        }

        [Serializable]
        public class MotionVRSettings_MotionSystem : MotionVRSettings
        {
            /// <summary>
            /// Sets pitch and roll to 12 and zeroes the heave limit together with the top and
            /// bottom factors, while the other factors keep 0.25.
            /// </summary>
            public MotionVRSettings_MotionSystem() : base()
            {
                maxPitchAmplitude = 12f;
                maxRollAmplitude = 12f;
                maxHeaveAmplitude = 0f;
                factorTop = 0f;
                factorBottom = 0f;
            }
        }

        [Serializable]
        public class MotionVRPlusSettings
        {
            public float maxSurgeAmplitude;
            public float maxSpeedValue;

            /// <summary>
            /// This class does not derive from MotionVRSettings, so base() here is the object
            /// constructor; the surge limit starts at 0.07 and the speed at 0.2.
            /// </summary>
            public MotionVRPlusSettings() : base()
            {
                maxSurgeAmplitude = 0.07f;
                maxSpeedValue = 0.2f;
            }
        }
    }
}
