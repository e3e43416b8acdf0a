using Solvira.PatientManager;
using UnityEngine;

namespace Solvira.Utility.UI
{
    /// <summary>
    /// Base class of all interface's elements, get some references on the components used in the interface and maintains events on these components
    /// </summary>
    [ExecuteInEditMode]
    public abstract class InterfaceBlock : MonoBehaviour
    {
        /// <summary>
        /// Runs once at start; when the connection comes up later, Update applies the labels again.
        /// </summary>
        protected virtual void Start()
        {
            GetComponents();
            SetStaticLabelsAndValues();
        }

        /// <summary>
        /// In edit mode, references are refetched with force every frame so hierarchy edits show
        /// without entering play mode.
        /// </summary>
        protected virtual void Update()
        {
            if (!Application.isPlaying)
            {
                GetComponents(true);
                SetStaticLabelsAndValues();
            }
            // Labels are applied again the first time the connection is established; the flag
            // limits this to one refresh.
            if (!_gpInitialized && Solvira.PatientManager.Communication.CommunicationEtablished)
            {
                _gpInitialized = true;
                SetStaticLabelsAndValues();
            }
        }

        /// <summary>
        /// Get elements used within the block 
        /// </summary>
        /// <param name="force"></param>
        protected virtual void GetComponents(bool force = false)
        {
        }

        /// <summary>
        /// Set values that are not going to be set up in the Update loop (e.g. labels, events on components)
        /// </summary>
        protected virtual void SetStaticLabelsAndValues()
        {
        }
        private bool _gpInitialized = false;
    }
}
