using UnityEngine;

namespace Solvira.Utility.UI
{
    /// <summary>
    /// Block that can be interactable or not
    /// </summary>
    [ExecuteInEditMode]
    public abstract class InteractableBlock : InterfaceBlock
    {
        public bool interactable = true;

        /// <summary>
        /// Update the interactability style, sets this up in the Update loop
        /// </summary>
        protected override void Update()
        {
            base.Update();
            // Runs every frame after the base update, so a change to interactable shows without
            // any extra call.
            ApplyInteractableStyle();
        }

        /// <summary>
        /// Update applied interactability style
        /// </summary>
        protected virtual void ApplyInteractableStyle()
        {
        }
    }
}
