/*
 * Drives the exercise control bar. It labels the start, pause and quit buttons, lays out the pause
 * button beside an optional stop button and wires each button to ExerciseState. Each frame it
 * shows start, or pause and stop, depending on whether the exercise is playing. Start runs the
 * setup once with warnings enabled. Outside play mode, Update repeats the setup every frame so
 * inspector edits appear immediately.
 */
using UnityEngine;
using UnityEngine.UI;
using Solvira.PatientManager;
using Solvira.PatientManager.Settings;

namespace Solvira.Utility.UI
{
    [ExecuteAlways]
    public class UIExerciseState : Singleton<UIExerciseState>
    {

        #region public properties


        public Button startButton;
        public Button pauseButton;
        public Button stopButton;
        public Button quitButton;
        /// <summary>
        /// Controls both whether the stop button can appear and how wide the pause button is laid
        /// out.
        /// </summary>
        public bool displayStopButton;


        #endregion



        private void Start()
        {
            ApplyLocalization(true);
            ApplyTransforms();
            ApplyListeners();
        }

        private void Update()
        {
            // Check every frame if ui needs refresh, for design time editing
            if (!Application.isPlaying)
            {
                ApplyLocalization();
                ApplyTransforms();
                ApplyListeners();
            }

            // Start is visible in every state except Playing, pause only while Playing, and stop
            // only while Playing with displayStopButton set.
            startButton.gameObject.SetActive(ExerciseState.State != ExerciseState.ApplicationState.Playing);
            pauseButton.gameObject.SetActive(ExerciseState.State == ExerciseState.ApplicationState.Playing);
            stopButton.gameObject.SetActive(displayStopButton && ExerciseState.State == ExerciseState.ApplicationState.Playing);
        }

        private void ApplyTransforms()
        {
            if (pauseButton)
            {
                RectTransform pauseRect = pauseButton.GetComponent<RectTransform>();
                // With a centred pivot, shrinking by 72 and shifting left by half of that keeps
                // the left edge fixed and frees 72 units on the right for the stop button.
                pauseRect.sizeDelta = new Vector2(displayStopButton ? -72 : 0, 0);
                pauseRect.anchoredPosition = new Vector2(displayStopButton ? -36 : 0, 0);
            }
        }

        private void ApplyLocalization(bool verbose = false)
        {
            var startLabel = GPv3.GetTranslation("start_button_label");
            // A translation equal to its own key counts as missing, and a built-in French or
            // English label is used instead; the warning is logged only on the verbose call from
            // Start, not on the per-frame editor refreshes.
            if (startLabel == "start_button_label")
            {
                if (verbose)
                {
                    Debug.LogWarning("Please add the key start_button_label to the translation list");
                }
                startLabel = CommonSettings.GetLanguage() == Language.FR ? "COMMENCER" : "START";
            }

            var pauseLabel = GPv3.GetTranslation("pause_button_label");
            if (pauseLabel == "pause_button_label")
            {
                if (verbose)
                {
                    Debug.LogWarning("Please add the key pause_button_label to the translation list");
                }
                pauseLabel = CommonSettings.GetLanguage() == Language.FR ? "PAUSE" : "PAUSE";
            }
            var quitLabel = GPv3.GetTranslation("quit_button_label");
            if (quitLabel == "quit_button_label")
            {
                if (verbose)
                {
                    Debug.LogWarning("Please add the key quit_button_label to the translation list");
                }
                quitLabel = CommonSettings.GetLanguage() == Language.FR ? "QUITTER" : "QUIT";
            }


            if (startButton)
            {
                startButton.GetComponentInChildren<Text>().text = startLabel;
            }

            if (pauseButton)
            {
                pauseButton.GetComponentInChildren<Text>().text = pauseLabel;
            }

            if (quitButton)
            {
                quitButton.GetComponentInChildren<Text>().text = quitLabel;
            }
        }

        private void ApplyListeners()
        {
            if (startButton)
            {
                // Removing before adding leaves at most one registration of this listener, even
                // though this runs from Start and again every editor frame.
                startButton.onClick.RemoveListener(Play);
                startButton.onClick.AddListener(Play);
            }

            if (pauseButton)
            {
                pauseButton.onClick.RemoveListener(Pause);
                pauseButton.onClick.AddListener(Pause);
            }

            if (stopButton)
            {
                stopButton.onClick.RemoveListener(Stop);
                stopButton.onClick.AddListener(Stop);
            }

            if (quitButton)
            {
                quitButton.onClick.RemoveListener(Quit);
                quitButton.onClick.AddListener(Quit);
            }
        }

        #region public methods





        public void Play()
        {
            ExerciseState.Play();
        }

        public void Pause()
        {
            ExerciseState.Pause();
        }



        public void Stop()
        {
            ExerciseState.Stop();
        }

        public void Quit()
        {
            ExerciseState.Quit();
        }


        #endregion

    }
}
