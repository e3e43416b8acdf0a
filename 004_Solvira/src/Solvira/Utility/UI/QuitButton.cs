/*
 * Labels a UI button with a translated quit text and makes clicking it exit the application. The
 * label is set once at start with a warning if no translation exists. Because the component also
 * runs outside play mode, the label is reapplied every frame in the editor.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace Solvira.Utility.UI
{
    [ExecuteAlways]
    public class QuitButton : MonoBehaviour
    {
        [SerializeField] public Button quit = null;

        void Start()
        {
            ApplyLocalization(true);
            quit.onClick.AddListener(() => Application.Quit());
        }

        void Update()
        {
            if (!Application.isPlaying)
            {
                ApplyLocalization(false);
            }
        }

        private void ApplyLocalization(bool verbose = false)
        {
            var text = Solvira.PatientManager.GPv3.GetTranslation("quit_button_label");
            // A lookup that returns the key itself means no translation exists, so a French or
            // English default is used instead.
            if (text == "quit_button_label")
            {
                if (verbose)
                {
                    Debug.LogWarning("Please add the key quit_button_label to the translation list");
                }

                text = Solvira.PatientManager.Settings.CommonSettings.GetLanguage() == Solvira.PatientManager.Settings.Language.FR ? "QUITTER" : "QUIT";
            }

            if (quit)
            {
                quit.GetComponentInChildren<UnityEngine.UI.Text>().text = text;
            }
        }
    }
}
