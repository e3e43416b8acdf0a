using System;
using UnityEngine;
using UnityEngine.UI;

namespace Solvira.Utility.UI
{
    /// <summary>
    /// Set of colors used by the interface blocks
    /// </summary>
    [System.Serializable]
    public class SimpleColorBlock
    {
        /// <summary>
        /// Normal state color
        /// </summary>
        public Color normalColor = new Color32(50, 50, 50, 255);
        /// <summary>
        /// Fill state color
        /// </summary>
        public Color fillColor = new Color32(40, 109, 212, 255);
        /// <summary>
        /// Disable state color
        /// </summary>
        public Color disabledColor = new Color(50f / 255f, 50f / 255f, 50f / 255f, 0.5f);
    }
}
