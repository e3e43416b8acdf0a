// Stand-in for the Unity XR plug-in management package (UnityEngine.XR.Management): the loader
// manager as state. No headset is driven. Declaring this namespace also declares UnityEngine.XR,
// which the project only imports.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.XR.Management
{
    /// <summary>
    /// One XR back-end. Stand-in: <see cref="deviceAvailable"/> (set by the host) says whether its
    /// headset is there, so whether Initialize succeeds.
    /// </summary>
    public partial class XRLoader
    {
        public string name = "XRLoader";

        public bool deviceAvailable;

        public bool initialized { get; private set; }

        public bool running { get; private set; }

        public virtual bool Initialize()
        {
            initialized = deviceAvailable;
            return initialized;
        }

        public virtual bool Start()
        {
            running = initialized;
            return running;
        }

        public virtual bool Stop()
        {
            running = false;
            return true;
        }

        public virtual bool Deinitialize()
        {
            running = false;
            initialized = false;
            return true;
        }
    }

    /// <summary>Chooses and runs the first loader that initializes.</summary>
    public partial class XRManagerSettings
    {
        /// <summary>Loaders to try, in order (set by the host; none by default).</summary>
        public List<XRLoader> loaders = new List<XRLoader>();

        public XRLoader activeLoader { get; private set; }

        public bool isInitializationComplete { get; private set; }

        /// <summary>Tries the loaders in order; the first that initializes becomes active.</summary>
        public IEnumerator InitializeLoader()
        {
            if (activeLoader != null)
            {
                yield break;
            }
            foreach (XRLoader loader in loaders)
            {
                if (loader != null && loader.Initialize())
                {
                    activeLoader = loader;
                    break;
                }
                yield return null;
            }
            isInitializationComplete = activeLoader != null;
        }

        public void StartSubsystems()
        {
            activeLoader?.Start();
        }

        public void StopSubsystems()
        {
            activeLoader?.Stop();
        }

        public void DeinitializeLoader()
        {
            activeLoader?.Deinitialize();
            activeLoader = null;
            isInitializationComplete = false;
        }
    }

    /// <summary>The project's XR settings.</summary>
    public partial class XRGeneralSettings
    {
        public static XRGeneralSettings Instance { get; set; } = new XRGeneralSettings();

        public XRManagerSettings Manager { get; set; } = new XRManagerSettings();
    }
}
