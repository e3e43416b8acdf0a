/*
 * Switches output from the headset to a flat second monitor once the patient-management link
 * reports the SCREEN_MODE parameter as true. Update checks this once, after communication is
 * established. The coroutine then stops XR and activates display 1 at its native resolution. It
 * places the main camera at a configured height looking straight ahead, and hangs a second camera
 * under it that renders to display 1. Both flags are static and shared by all instances, so the
 * check happens only once per session.
 */
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;
using UnityEngine.XR.Management;
using Solvira.Device.External;

namespace Solvira.Tools
{
    public class ScreenMode : Singleton<ScreenMode>
    {
        /// <summary>
        /// Both values are read from the current project's package data on every access, so they
        /// are never cached here.
        /// </summary>
        public static float CameraHeight => Projects.GetProject().PackageData.screenMode_DefaultHeight;
        public static float FieldOfView => Projects.GetProject().PackageData.screenMode_FieldOfView;

        /// <summary>
        /// Set only after the switch has fully completed; it makes the coroutine return at once if
        /// it is started again.
        /// </summary>
        static bool s_isScreenModeEnabled = false;
        static bool s_checkDone;
        public Camera secCamera;

        void Update()
        {
            if (Solvira.PatientManager.Communication.CommunicationEtablished && !s_checkDone)
            {
                SolviraPackageDebug.Log("Communication etablished",
                    "Screen mode: " + Solvira.PatientManager.GPv3.TryGetParameter("SCREEN_MODE",
                        false), true, "ScreenMode");
                if (Solvira.PatientManager.GPv3.TryGetParameter(
                        "SCREEN_MODE", false) && !s_isScreenModeEnabled)
                {
                    StartCoroutine(EnableSecondScreenDisplay());
                }

                // Set whether or not screen mode was requested, so the parameter is only checked
                // on the first frame after communication is up.
                s_checkDone = true;
            }
        }

        static void StopXR()
        {
            // Subsystems are stopped before the loader is deinitialized, the order XR Management
            // expects.
            SolviraPackageDebug.Log("Stopping XR...", "", true, "ScreenMode");
            XRGeneralSettings.Instance.Manager.StopSubsystems();
            XRGeneralSettings.Instance.Manager.DeinitializeLoader();
            SolviraPackageDebug.Log("XR stopped", "", true, "ScreenMode");
        }

        static IEnumerator StartXR()
        {
            // Waits for the loader initialization coroutine to finish. If activeLoader is still
            // null afterwards, no loader could start, and subsystems are not started.
            yield return XRGeneralSettings.Instance.Manager.InitializeLoader();

            if (XRGeneralSettings.Instance.Manager.activeLoader == null)
            {
                Debug.LogError("Initializing XR Failed. Check Editor or Player log for details.");
            }
            else
            {
                Debug.Log("Starting XR...");
                XRGeneralSettings.Instance.Manager.StartSubsystems();

                yield return null;
            }

            SolviraPackageDebug.Log("OpenXR enabled", "", true, "ScreenMode");
        }

        static IEnumerator EnableSecondScreenDisplay()
        {
            if (s_isScreenModeEnabled)
                yield break;

            // With a single display nothing is changed, and XR keeps running, because this check
            // comes before StopXR.
            if (Display.displays.Length <= 1)
            {
                SolviraPackageDebug.LogError("Can't enable second screen mode", "Not enought display detected",
                    "SecondScreenDisplay");
                yield break;
            }

            StopXR();

            // Display 1 is the second monitor. It is activated at its system width and height with
            // a refresh rate of 60.
            Display.displays[1].Activate(Display.displays[1].systemWidth, Display.displays[1].systemHeight, 60);

            if (Camera.main == null)
            {
                SolviraPackageDebug.LogError("Can't enable screen mode", "Can't access the main camera",
                    "ScreenMode");
                yield break;
            }

            // The headset no longer drives the pose, so the camera is set to a fixed local pose.
            // For example, a configured height of 1.6 gives a local position of (0, 1.6, 0) with
            // no rotation.
            Camera.main.transform.localPosition = new Vector3(0f, CameraHeight, 0f);
            Camera.main.transform.localEulerAngles = Vector3.zero;

            var go = ScreenMode.Instance?.secCamera?.gameObject;
            if (go == null)
            {
                go = new GameObject("[ScreenMode] SecondScreenCamera");
            }

            // Parented to the main camera with an identity local transform, so it shares the main
            // camera's pose without copying it each frame.
            go.transform.SetParent(Camera.main.transform);
            go.transform.localPosition = Vector3.zero;
            go.transform.localEulerAngles = Vector3.zero;
            go.transform.localScale = Vector3.one;

            // A Camera is added only when none was assigned in the inspector. When one was
            // assigned, the object reused above already carries it.
            if (ScreenMode.Instance?.secCamera == null)
            {
                ScreenMode.Instance.secCamera = go.AddComponent<Camera>();
            }

            // These settings are copied from the main camera only once. Later changes to the main
            // camera are not followed, apart from its pose, which comes through the parenting.
            ScreenMode.Instance.secCamera.targetDisplay = 1;
            ScreenMode.Instance.secCamera.stereoTargetEye = StereoTargetEyeMask.None;
            ScreenMode.Instance.secCamera.cullingMask = Camera.main.cullingMask;
            ScreenMode.Instance.secCamera.nearClipPlane = Camera.main.nearClipPlane;
            ScreenMode.Instance.secCamera.farClipPlane = Camera.main.farClipPlane;
            ScreenMode.Instance.secCamera.clearFlags = Camera.main.clearFlags;
            ScreenMode.Instance.secCamera.backgroundColor = Camera.main.backgroundColor;

            // Both cameras get the same project field of view, so the flat view matches the main
            // view.
            Camera.main.fieldOfView = FieldOfView;
            ScreenMode.Instance.secCamera.fieldOfView = FieldOfView;

            // Unity ignores targetFrameRate while vSyncCount is non-zero, so vsync is turned off
            // first to let the 90 fps cap take effect.
            QualitySettings.vSyncCount = 0;
            Application.targetFrameRate = 90;

            s_isScreenModeEnabled = true;

            SolviraPackageDebug.Log("Second screen enabled", "", true, "ScreenMode");
        }

        /// <summary>
        /// Transform is skipped because every GameObject already has one and a second cannot be
        /// added.
        /// </summary>
        private static void DuplicateAllComponents(GameObject source, GameObject destination)
        {
            foreach (Component component in source.GetComponents<Component>())
            {
                if (component.GetType() == typeof(Transform))
                {
                    continue;
                }

                CopyComponent(component, destination);
            }
        }

        /// <summary>
        /// Adds a component of the source's runtime type, then copies each public property by
        /// reflection. Names in the skip list refer to the owning object or scene. Any property
        /// whose get or set throws is passed over silently, so the copy can be partial.
        /// </summary>
        private static T CopyComponent<T>(T component, GameObject destination) where T : Component
        {
            System.Type type = component.GetType();
            Component copy = destination.AddComponent(type);
            System.Reflection.PropertyInfo[] properties = type.GetProperties();

            var skippedProperties = new System.Collections.Generic.List<string>
            {
                "name", "transform", "gameObject", "rigidbody", "camera", "scene"
            };
            foreach (System.Reflection.PropertyInfo property in properties)
            {
                try
                {
                    if (skippedProperties.Contains(property.Name))
                        continue;

                    property.SetValue(copy, property.GetValue(component));
                }
                catch (Exception)
                {
                }
            }

            return copy as T;
        }
    }
}
