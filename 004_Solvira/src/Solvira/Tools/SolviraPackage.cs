/*
 * Bootstraps the runtime package when the game loads. It reads the selected project, loads the
 * settings files and starts the patient-management communication. It then places the manager and
 * tool objects in the scene. Each object is looked up first. Only when none exists is one
 * instantiated from a SolviraPackageResources template or added as a bare component, and project
 * flags decide which objects are wanted. Created objects get a Solvira prefix in their name and
 * are moved last in their hierarchy level.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using Solvira.Device.External;
using Solvira.Device.External.UI;
using Solvira.Device.Tracker;
using Solvira.PatientManager.Settings;
using Solvira.Utility;

namespace Solvira.Tools
{
    public static class SolviraPackage
    {
        /// <summary>
        /// Found means an existing object was returned. Created means a new one was instantiated or
        /// added.
        /// </summary>
        public enum Info
        {
            Found,
            Created,
            Added
        }

        /// <summary>
        /// Set once during load. It is true when any command-line argument is "debug" in any letter
        /// case, or exactly "-d".
        /// </summary>
        public static bool s_debugMode;

        /// <summary>
        /// Unity calls this once at startup, by default after the first scene has loaded, so the
        /// lookups below see that scene's objects. Because the method is async void, it hands
        /// control back to Unity at the await, and the rest runs a second later on the main thread.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        static async void OnGameLoaded()
        {
            // Invariant culture is set as the default for threads, so a decimal such as 1.5 is not
            // read or written with a locale's comma.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;

            SolviraPackageDebug.PushHeader("Initialization");
            //Inisialize project informations

            var project = Projects.GetProject();
            // Without a project nothing else is set up: no settings, no communication and no scene
            // objects.
            if (project == null)
            {
                SolviraPackageDebug.LogError("No project found !",
                    $"Please select or define or project in Solvira/Package settings window");
                return;
            }

            SolviraPackageDebug.Log("Project started",
                $" - Name : {project.BuildData.applicationName}\n - Version : {project.BuildData.Version}");

            // "DEBUG" matches because of ToLower, but "-D" does not, because "-d" is compared as
            // written.
            s_debugMode = Environment.GetCommandLineArgs().ToList().Any(x => x.ToLower() == "debug" || x == "-d");
            if (s_debugMode)
            {
                SolviraPackageDebug.Log("Software started on debug mode !", "");
            }

            SolviraPackageDebug.PushHeader("GPv3");
            CommonSettings.LoadFromFile();
            LocalSettings.LoadFromFile();
            DeviceSettings.LoadFromFile();
            // A fixed 1000 ms wait between loading the settings files and starting communication.
            // Frames keep running meanwhile, so the objects below appear about a second after
            // load.
            await Task.Delay(1000);
            PatientManager.Communication.Initialize();
            SolviraPackageDebug.PopHeader();

            ImportLicenseManager();
            ImportDevices();
            ImportTools();

            // The EventSystem is found through its StandaloneInputModule component, which is the
            // template's type.
            FindOrCreate(Resources.template_EventSystem, null, out var eventSystemInfo);
            SolviraPackageDebug.Log("Added EventSystem", eventSystemInfo == Info.Found ? "Found" : "Created");
            SolviraPackageDebug.PopHeader();
        }

        public static SolviraPackageResources Resources => SolviraPackageResources.Instance;

        static void ImportLicenseManager()
        {
            var project = Projects.GetProject();
            // Skipped only when there is no other key (negative ID) and the Solvira key is not
            // used either.
            if (project.licenseData.otherLicenseKey.ID < 0 && !project.licenseData.useSolviraLicenseKey)
            {
                SolviraPackageDebug.LogWarning("LicenseManager not created", "Disabled in project settings");
                return;
            }

            FindOrCreate(Resources.template_LicenseManager, null, out var found);
            SolviraPackageDebug.Log("Added LicenseManager", found == Info.Found ? "Found" : "Created");
        }

        /// <summary>
        /// Imports the tracker manager, the device manager and the console, in that order. The
        /// console is added whatever the project flags say.
        /// </summary>
        static void ImportDevices()
        {
            var project = Projects.GetProject();
            {
                void ImportTrackerManager()
                {
                    //Tracker Manager
                    if (project.PackageData.tracker_enabled)
                    {
                        FindOrCreate(Resources.template_TrackerManager, null, out var trackerFound);
                        SolviraPackageDebug.Log("Added TrackerManager",
                            trackerFound == Info.Found ? "Found" : "Created");
                    }
                }

                void ImportDeviceManager()
                {
                    //Device Manager
                    if (project.PackageData.forceMesurementPlatform_usage != Device.External.Platform.Usage.None ||
                        project.PackageData.dynamicPlatform_usage != Device.External.Platform.Usage.None ||
                        project.PackageData.dynamicPlatform_surgeUsage != Device.External.Platform.Usage.None)
                    {
                        FindOrCreate(Resources.template_DeviceManager, null, out var deviceManagerFound);
                        SolviraPackageDebug.Log("Added DeviceManager",
                            deviceManagerFound == Info.Found ? "Found" : "Created");

                        // The device canvas also needs the main panel or the sub panel to be
                        // allowed.
                        if (project.PackageData.platforms_AllowMainPanel ||
                            project.PackageData.platforms_AllowSubPanel)
                        {
                            // The canvas template is a plain GameObject, so FindOrCreate cannot be
                            // used. Its presence is checked through its main-panel content
                            // component instead.
                            if (GameObject.FindObjectOfType<UIDevicePlatforms_MainPanelContent>() != null)
                            {
                                SolviraPackageDebug.Log("Added Device canvas", "Found");
                            }
                            else
                            {
                                GeneratedObjectFormatting(
                                    GameObject.Instantiate(Resources.template_DeviceCanvas, null));
                                SolviraPackageDebug.Log("Added Device canvas", "Created");
                            }
                        }
                    }
                }

                ImportTrackerManager();
                ImportDeviceManager();
                ImportInGameConsole();
            }


            void ImportInGameConsole()
            {
                FindOrCreate(Resources.template_InGameConsole, null, out var consoleFound);
                SolviraPackageDebug.Log("Added InGameConsole", consoleFound == Info.Found ? "Found" : "Created");
            }
        }

        static void ImportTools()
        {
            var project = Projects.GetProject();
            void ImportShortcutTool()
            {
                //Shortcut Tool
                if (project.PackageData.shortcuts_displayShortcutPanel && project.PackageData.shortcuts_sprites.Count > 0)
                {
                    FindOrCreate(Resources.template_ShortcutsPanel, null, out var shortcutToolFound);
                    SolviraPackageDebug.Log("Added shortcut panel",
                        shortcutToolFound == Info.Found ? "Found" : "Created");
                }
            }

            void ImportScreenMode()
            {
                //Screen Mode
                if (project.PackageData.screenMode_AllowScreeenMode)
                {
                    // The tool depends on the GPv3 parameter, so the tool is not added when the
                    // parameter is not defined.
                    if (!PatientManager.GPv3.ExistsAsParameter("SCREEN_MODE"))
                    {
                        SolviraPackageDebug.LogWarning("Can't add screen mode tool",
                            "The SCREEN_MODE parameter doens't exists.");
                    }
                    else
                    {
                        // Added as a bare component instead of from a template, then renamed to
                        // "[Solvira - Tool] ScreenMode".
                        FindOrAdd<ScreenMode>("[Tool] ScreenMode", out var screenModeFound);
                        SolviraPackageDebug.Log("Added screen mode tool",
                            screenModeFound == Info.Found ? "Found" : "Created");
                    }
                }
            }

            void ImportFPSTool()
            {
                if (project.PackageData.FPSPanel_AllowPanelDisplay)
                {
                    FindOrCreate(Resources.template_FPSPanel, null, out var fpsPanelState);
                    SolviraPackageDebug.Log("Added FPS panel", fpsPanelState == Info.Found ? "Found" : "Created");
                }
            }

            void ImportMirrorView()
            {
                if (project.PackageData.MirrorView_AllowScreenCamera)
                {
                    FindOrCreate(Resources.template_MirrorView, null, out var mirrorViewfound);
                    SolviraPackageDebug.Log("Added Screen Camera tool",
                        mirrorViewfound == Info.Found ? "Found" : "Created");
                }
            }


            void ImportSteamVRRecenterTool()
            {
                //SteamVR Recenter
                if (GameObject.FindObjectOfType<SteamVR_Recenter>() == null)
                {
                    // The recenter component goes on the main camera's parent, not on the camera.
                    // A camera at the scene root, or no main camera, gives a warning instead.
                    var mainCameraParent = Camera.main?.transform?.parent?.gameObject;
                    if (mainCameraParent == null)
                    {
                        SolviraPackageDebug.LogWarning("Can't add SteamVR recenter tool",
                            $"Can't find main camera");
                    }
                    else
                    {
                        mainCameraParent.AddComponent<SteamVR_Recenter>();

                        SolviraPackageDebug.Log("Added SteamVR recenter tool", "Created");
                    }
                }
                else
                {
                    SolviraPackageDebug.Log("Added SteamVR recenter tool", "Found");
                }
            }

            void ImportExerciseState()
            {
                // ExerciseState is added in every project; no flag controls it.
                FindOrAdd<ExerciseState>("[Tool] ExerciseState", out var state);
                SolviraPackageDebug.Log("Added ExerciseState", state == Info.Found ? "Found" : "Created");
            }

            // Tools are imported in this order. The recenter tool comes first because it uses
            // Camera.main, not a template.
            ImportSteamVRRecenterTool();
            ImportShortcutTool();
            ImportScreenMode();
            ImportFPSTool();
            ImportExerciseState();
            ImportMirrorView();
        }


        /// <summary>
        /// Will find or create a new object based on template of T type.
        /// </summary>
        /// <returns>Return the found or created object.</returns>
        static T FindOrCreate<T>(T template, Transform parent, out Info info) where T : Component
        {
            // FindObjectOfType skips inactive objects by default, so an inactive existing copy
            // leads to a new one being created. When an object is found, the template is ignored.
            T item = GameObject.FindObjectOfType<T>();
            if (item != null)
            {
                info = Info.Found;
            }
            else
            {
                // Instantiating a component template clones its whole GameObject and returns the
                // matching component on the clone. A null parent puts the clone at the scene root.
                item = GameObject.Instantiate(template, parent);
                GeneratedObjectFormatting(item.gameObject);
                info = Info.Created;
            }

            return item;
        }

        /// <summary>
        /// Will find or create a new object without any template.
        /// </summary>
        /// <param name="parent">Object receiving the component if created, or null to create a new object</param>
        /// <returns>Return the found or created object.</returns>
        static T FindOrAdd<T>(GameObject parent, out Info info) where T : Component
        {
            T item = GameObject.FindObjectOfType<T>();
            if (item != null)
            {
                info = Info.Found;
            }
            else
            {
                if (parent != null)
                {
                    item = parent.AddComponent<T>();
                }
                else
                {
                    // The object is named by the type's full name, for example
                    // "Solvira.Tools.ExerciseState". Unlike in the string overload, the name is
                    // not given the Solvira prefix.
                    item = new GameObject(typeof(T).ToString()).AddComponent<T>();
                }

                info = Info.Created;
            }

            return item;
        }

        /// <summary>
        /// Will find or create a new object without any template.
        /// </summary>
        /// <param name="name">Name of the new object if created</param>
        /// <returns>Return the found or created object.</returns>
        static T FindOrAdd<T>(string name, out Info info) where T : Component
        {
            T item = GameObject.FindObjectOfType<T>();
            if (item != null)
            {
                info = Info.Found;
            }
            else
            {
                // The given name passes through GeneratedObjectFormatting, so a bracketed name
                // gets "Solvira - " inserted after each bracket.
                item = new GameObject(name).AddComponent<T>();
                GeneratedObjectFormatting(item.gameObject);

                info = Info.Created;
            }

            return item;
        }

        /// <summary>
        /// Examples: "[Tool] ScreenMode" becomes "[Solvira - Tool] ScreenMode", and
        /// "TrackerManager(Clone)" becomes "[Solvira] TrackerManager". Every "[" is replaced, not
        /// only the first. The object is moved to the end of its hierarchy level.
        /// </summary>
        static void GeneratedObjectFormatting(GameObject target)
        {
            if (target.name.StartsWith("["))
            {
                target.name = target.name.Replace("[", "[Solvira - ");
            }
            else
            {
                target.name = "[Solvira] " + target.name;
            }

            target.name = target.name.Replace("(Clone)", "");
            target.transform.SetAsLastSibling();
        }
    }
}
