/*
 * Lets keys act as the start, pause and resume buttons by invoking a button's onClick when it is
 * assigned and active in the hierarchy, and lets the quit key exit the application. Only the first
 * matching branch runs each frame.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Shortcuts : MonoBehaviour
{
    [Header("Keyboard action")]
    [SerializeField]
    private KeyCode startCode = KeyCode.Space;
    [SerializeField]
    private KeyCode pauseCode = KeyCode.Space;
    [SerializeField]
    private KeyCode resumeCode = KeyCode.Space;
    [SerializeField]
    private KeyCode quitCode = KeyCode.Escape;

    [Header("UI Actions")]
    [SerializeField]
    private Button PauseButton;
    [SerializeField]
    private Button ResumeButton;
    [SerializeField]
    private Button StartButton;
    [SerializeField]
    private Button QuitButton;
    [SerializeField]
    private Button RestartButton;

    [Header("Keyboard Editor action")]
    [SerializeField]
    private KeyCode skipCode = KeyCode.P;

    private void Update() {
        // Start, pause and resume all default to Space. One press triggers whichever of these is
        // active first, in that order, so at most one fires per frame.
        if (Input.GetKeyDown(startCode) && StartButton != null && StartButton.gameObject.activeInHierarchy) {
            StartButton.onClick.Invoke();
        } else if (Input.GetKeyDown(pauseCode) && PauseButton != null && PauseButton.gameObject.activeInHierarchy) {
            PauseButton.onClick.Invoke();
        } else if (Input.GetKeyDown(resumeCode) && ResumeButton != null && ResumeButton.gameObject.activeInHierarchy) {
            ResumeButton.onClick.Invoke();
        }
        else if (Input.GetKeyDown(quitCode)) {
            Application.Quit();
        }
    }
}
