using Solvira.Tools;
using UnityEngine;
using UnityEngine.UI;

namespace Solvira.Utility
{
    /// <summary>
    /// Shows the project's keyboard shortcut pictures, one image each, in the language of the
    /// common settings.
    /// </summary>
    public class ShortcutsPanel : MonoBehaviour
    {
        /// <summary>
        /// Copied once per picture, then hidden.
        /// </summary>
        public Image shortcutTemplate;

        void Start()
        {
            foreach (var sprite in Projects.GetProject().PackageData.shortcuts_sprites)
            {
                Instantiate(shortcutTemplate, shortcutTemplate.transform.parent).sprite = sprite;
            }
            shortcutTemplate.gameObject.SetActive(false);
        }
    }
}
