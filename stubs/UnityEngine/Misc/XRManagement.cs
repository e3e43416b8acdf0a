// Stand-in for the Unity XR plug-in management package (UnityEngine.XR.Management): the loader
// manager, with no loader to run (no headset here). Declaring this namespace also declares
// UnityEngine.XR, which the project only imports.
using System.Collections;

namespace UnityEngine.XR.Management
{
    /// <summary>One XR back-end.</summary>
    public partial class XRLoader
    {
    }

    /// <summary>Chooses and runs the first loader that initializes; there is none here.</summary>
    public partial class XRManagerSettings
    {
        /// <summary>Always null: no loader initializes.</summary>
        public XRLoader activeLoader { get; }

        /// <summary>Tries the loaders in order: there is none, so it ends at once.</summary>
        public IEnumerator InitializeLoader()
        {
            yield break;
        }

        public void StartSubsystems()
        {
        }

        public void StopSubsystems()
        {
        }

        public void DeinitializeLoader()
        {
        }
    }

    /// <summary>The project's XR settings.</summary>
    public partial class XRGeneralSettings
    {
        public static XRGeneralSettings Instance { get; } = new XRGeneralSettings();

        public XRManagerSettings Manager { get; } = new XRManagerSettings();
    }
}
