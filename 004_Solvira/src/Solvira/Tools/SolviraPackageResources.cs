/*
 * A ScriptableObject asset holding the prefab and component templates that SolviraPackage
 * instantiates when a scene lacks them. Instance loads the asset lazily from a Resources folder
 * and caches it in a static field. The asset is made through the Solvira/Resources create menu.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Solvira.Device.External;
using Solvira.Device.External.UI;
using Solvira.Device.Tracker;
using Solvira.Utility;

namespace Solvira.Tools
{
    [System.Serializable]
    [CreateAssetMenu(fileName = "SolviraResources", menuName = "Solvira/Resources", order = 1)]
    public class SolviraPackageResources : ScriptableObject
    {
        static SolviraPackageResources instance;

        /// <summary>
        /// Folder inside a Resources directory. Joined with the asset name it gives
        /// "Solvira/SolviraResources", so the asset file must be called SolviraResources.
        /// </summary>
        public static string resourcesFilePath => "Solvira";

        public static SolviraPackageResources Instance
        {
            get
            {
                // Unity's object test also treats a destroyed asset as missing, so it gets loaded
                // again. Loading returns null when no asset exists at
                // Resources/Solvira/SolviraResources.
                if (!instance)
                {
                    instance = Resources.Load<SolviraPackageResources>(resourcesFilePath + "/SolviraResources");
                }

                return instance;
            }
        }

        /// <summary>
        /// Each template's field type is the component type that FindOrCreate searches for, so that
        /// type decides how an existing copy in the scene is detected.
        /// </summary>
        public LicenseManager.QLM.LicenseManager template_LicenseManager;
        public TrackerManager template_TrackerManager;
        public ExternalDeviceManager template_DeviceManager;
        /// <summary>
        /// A plain GameObject, so SolviraPackage detects an existing canvas through a component
        /// found inside it, not through this type.
        /// </summary>
        public GameObject template_DeviceCanvas;
        public InGameConsole template_InGameConsole;
        public ShortcutsPanel template_ShortcutsPanel;
        public ScreenMode template_ScreenMode;
        public FPSCounterPanel template_FPSPanel;
        public ExerciseState template_ExerciseState;
        public StandaloneInputModule template_EventSystem;
        public PractitionerMirrorView template_MirrorView;
    }
}
