/*
 * Exercises the platform's UI tools in a scene built by TestHost.StartScene, driving them as a
 * user would: pointer clicks sent straight to the target object, keys held for one frame, and
 * slider or dropdown values set in code. EngineHost.Step advances frames between each action and
 * its check. The tests then read back GPv3 parameters and results, and the texts, poses and
 * settings the tools produced. Several tools keep state in statics or in shared constraints, so
 * the tests that change them put that state back through the Session subclass, reflection or a
 * saved value, inside finally blocks so a failed assertion does not reach the next test.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Solvira;
using Solvira.PatientManager;
using Solvira.Tools;
using Solvira.Utility.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The platform's tools behind the licence check: exercise state and its buttons, the
    /// parameter-bound UI blocks, recenter, FPS panel, mirror view and screen mode.
    /// </summary>
    public class PlatformUiTests
    {
        /// <summary>
        /// Clears the session that ExerciseState keeps in statics.
        /// </summary>
        class Session : ExerciseState
        {
            /// <summary>
            /// ExerciseState keeps the session's state and elapsed time in statics that this
            /// subclass can reach. Setting them back to WaitingForStart and zero gives the next
            /// test a fresh session.
            /// </summary>
            public static void Clear()
            {
                _state = ApplicationState.WaitingForStart;
                _elapsedDuration = 0;
            }
        }

        /// <summary>
        /// Clears the statics in which ScreenMode remembers that it ran.
        /// </summary>
        static void ClearScreenMode()
        {
            // ScreenMode keeps these two private static flags across scenes. Setting both to false
            // makes a new ScreenMode run its check again. GetField gives null for a name it cannot
            // find, so a renamed field makes this line throw.
            foreach (string name in new[] { "s_checkDone", "s_isScreenModeEnabled" })
                typeof(ScreenMode).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        }

        /// <summary>
        /// A UI object with a component of type T, under the parent if one is given.
        /// </summary>
        static T Add<T>(string name, Component parent = null) where T : Component
        {
            // Every object gets a RectTransform from the start, as UI components expect.
            var go = new GameObject(name, typeof(RectTransform));
            // With worldPositionStays false, the object keeps its local values instead of having
            // them recomputed against the parent.
            if (parent != null) go.transform.SetParent(parent.transform, false);
            // The object already has a RectTransform, and Unity's AddComponent gives null for a
            // second one. Add<RectTransform> therefore returns the existing component.
            return go.TryGetComponent(out T existing) ? existing : go.AddComponent<T>();
        }

        /// <summary>
        /// The fill image gives the slider a fill rect to size as its value changes.
        /// </summary>
        static Slider AddSlider(string name, Component parent)
        {
            var slider = Add<Slider>(name, parent);
            slider.fillRect = Add<Image>("Fill", slider).rectTransform;
            return slider;
        }

        /// <summary>
        /// The child Text is where blocks and assertions find the button's label, through
        /// GetComponentInChildren.
        /// </summary>
        static Button AddButton(string name, Component parent)
        {
            var button = Add<Button>(name, parent);
            Add<Text>("Text", button);
            return button;
        }

        /// <summary>
        /// Sends a pointer click straight to the object's click handlers during this call, with no
        /// input or raycast. The handler's direct effect is in place on the next line, but anything
        /// other components pick up in their updates still needs a step.
        /// </summary>
        static void Click(Component target) =>
            ExecuteEvents.Execute(target.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);

        [Fact]
        public void ExerciseState_ButtonsDriveTheSessionAndItTimesOut()
        {
            // The quit and timeout events are static. The counting listeners are therefore
            // removed, and the session cleared, in the finally block whether or not an assertion
            // fails.
            var rig = TestHost.StartScene();
            Session.Clear();
            int quits = 0, timeouts = 0;
            UnityEngine.Events.UnityAction onQuit = () => quits++, onTimeout = () => timeouts++;
            ExerciseState.onQuit.AddListener(onQuit);
            ExerciseState.onTimeout.AddListener(onTimeout);
            try
            {
                // The session length in seconds, as the clock readings below bear out.
                GPv3.TrySetParameter("SESSION_DURATION", 2);
                new GameObject("[Tool] ExerciseState").AddComponent<ExerciseState>();
                var ui = Add<UIExerciseState>("ExercisePanel");
                ui.displayStopButton = true;
                ui.startButton = AddButton("Start", ui);
                ui.pauseButton = AddButton("Pause", ui);
                ui.stopButton = AddButton("Stop", ui);
                ui.quitButton = AddButton("Quit", ui);
                var timer = Add<TimerBlock>("Timer");
                var caption = Add<Text>("Label", timer);
                var clock = Add<Text>("Value", timer);
                // One frame so the new components run their start-up and fill in their labels.
                EngineHost.Step();
                // The ball game gets its session too: it follows ExerciseState's play and pause.
                Communication.OnInitialization.Invoke();
                Assert.Equal("START", ui.startButton.GetComponentInChildren<Text>().text);
                Assert.Equal("Remaining time", caption.text);

                Click(ui.startButton);
                TestHost.Steps(45);
                // Playing hides the start button.
                Assert.True(ExerciseState.IsPlaying && !ui.startButton.gameObject.activeSelf);
                Assert.False(PersistentSingleton<GameState>.Instance.IsPaused());
                Click(ui.pauseButton);
                TestHost.Steps(45);
                // Pausing the exercise also pauses the GameState singleton.
                Assert.True(ExerciseState.IsPaused && PersistentSingleton<GameState>.Instance.IsPaused());
                // TestHost.Steps defaults to 1/90 s a frame, so 45 steps are 0.5 s of play. With
                // SESSION_DURATION at 2, the 1.5 s left shows as 2.
                Assert.Equal(0.5f, ExerciseState.ElapsedDuration, 3);
                Assert.Equal("2<size=16>s</size>", clock.text);

                Click(ui.quitButton);
                EngineHost.Step();
                // The quit button asks the engine to quit and raises onQuit once.
                Assert.True(EngineHost.QuitRequested && quits == 1);

                Click(ui.startButton);
                EngineHost.Step();
                // Stop comes after one frame of play, and the 45 steps after it add nothing. The
                // elapsed time is the earlier 0.5 s plus that frame, 0.511.
                Click(ui.stopButton);
                TestHost.Steps(45);
                Assert.Equal(ExerciseState.ApplicationState.Stopped, ExerciseState.State);
                Assert.Equal(0.511f, ExerciseState.ElapsedDuration, 3);

                // Played again, the session reaches SESSION_DURATION: timeout, then quit.
                Click(ui.startButton);
                TestHost.Steps(45);
                // Another 0.5 s brings the elapsed time to about 1.011 s, so just under 1 s is
                // left.
                Assert.Equal("1<size=16>s</size>", clock.text);
                TestHost.Steps(100);
                // The 100 further frames run past 2 s. onTimeout fires once and the session quits,
                // which is onQuit's second call after the quit button's.
                Assert.True(timeouts == 1 && quits == 2);
                Assert.Equal(ExerciseState.ApplicationState.Quitting, ExerciseState.State);
                Assert.Equal("0<size=16>s</size>", clock.text);
            }
            finally
            {
                ExerciseState.onQuit.RemoveListener(onQuit);
                ExerciseState.onTimeout.RemoveListener(onTimeout);
                Session.Clear();
            }
        }

        [Fact]
        public void SliderBlock_ShowsAndWritesAFloatParameter()
        {
            // The slider value here is ten times the parameter: 0.5 sits at 5, and moving to 15
            // writes 1.5. The Value text carries the unit in a smaller size tag.
            var rig = TestHost.StartScene();
            var block = Add<SliderBlock>("SpawnRate");
            block.parameterKey = "spawn_rate";
            var label = Add<Text>("Label", block);
            var value = Add<Text>("Value", block);
            var slider = AddSlider("Slider", block);
            EngineHost.Step();
            Assert.Equal("Spawn rate", label.text);
            Assert.Equal("0.5 <size=16>/s</size>", value.text);
            Assert.Equal(5f, slider.value);

            slider.value = 15f;
            EngineHost.Step();
            Assert.Equal(1.5f, GPv3.GetParameter<float>("spawn_rate"), 4);
            Assert.Equal("1.5 <size=16>/s</size>", value.text);

            // A step of 0 is no step: the slider scales by the decimals of min and max instead.
            GPv3.GetParameterConstraint("patient_height").step = 0f;
            var height = Add<SliderBlock>("PatientHeight");
            height.parameterKey = "patient_height";
            var heightSlider = AddSlider("Slider", height);
            EngineHost.Step();
            // patient_height has one decimal, so its maximum of 2.2 becomes 22 on the slider, and
            // 18 writes back 1.8.
            Assert.Equal(22f, heightSlider.maxValue, 4);
            heightSlider.value = 18f;
            EngineHost.Step();
            Assert.Equal(1.8f, GPv3.GetParameter<float>("patient_height"), 4);
        }

        [Fact]
        public void SwitchBlock_FollowsAndWritesABoolParameter()
        {
            var rig = TestHost.StartScene();
            var block = Add<Solvira.Utility.UI.SwitchBlock>("VisualAid");
            block.parameterKey = "visual_aid";
            var label = Add<Text>("Label", block);
            var toggle = Add<Toggle>("Toggle", block);
            // The knob is found under SwitchCase/Image/Checkmark inside the toggle, so this path
            // is built level by level.
            var knob = Add<Image>("Checkmark", Add<RectTransform>("Image", Add<RectTransform>("SwitchCase", toggle))).rectTransform;
            TestHost.Steps(6);
            Assert.Equal("Visual aid", label.text);
            Assert.True(toggle.isOn);
            // While on, the knob's left anchor sits at 0.5; once off, it sits at 0.
            Assert.Equal(0.5f, knob.anchorMin.x);

            // The click flips the toggle, which writes false to visual_aid.
            Click(toggle);
            TestHost.Steps(6);
            Assert.False(GPv3.GetParameter<bool>("visual_aid"));
            Assert.Equal(0f, knob.anchorMin.x);
        }

        [Fact]
        public void DropdownAndChoiceBlocks_ShowTheOptionsAndWriteTheChosenOne()
        {
            var rig = TestHost.StartScene();
            // The constraint object is shared, so its options are saved here and put back in
            // finally. The assignment below changes what later reads of sport see.
            var sport = GPv3.GetParameterConstraint("sport");
            var options = sport.options;
            try
            {
                // Keys name the options and values hold the parameter value as text. The blocks
                // show the keys capitalised.
                sport.options = new Dictionary<string, string> { { "football", "0" }, { "handball", "1" }, { "baseball", "2" } };
                var dropdownBlock = Add<DropdownBlock>("SportDropdown");
                dropdownBlock.parameterKey = "sport";
                Add<Text>("Label", dropdownBlock);
                var shown = Add<Text>("Value", dropdownBlock);
                var dropdown = Add<Dropdown>("Dropdown", dropdownBlock);
                var choiceBlock = Add<ChoiceBlock>("SportChoice");
                choiceBlock.parameterKey = "sport";
                Add<Text>("Label", choiceBlock);
                choiceBlock.choicesContainer = Add<RectTransform>("Choices", choiceBlock);
                // The template toggle uses its Image as the checked graphic and has a Text for the
                // option name. The block fills choicesContainer with one toggle per option made
                // from it.
                var template = choiceBlock.templateToggle = Add<Image>("Choice").gameObject.AddComponent<Toggle>();
                template.graphic = template.targetGraphic;
                Add<Text>("Text", template);
                EngineHost.Step();
                var choices = choiceBlock.choicesContainer.GetComponentsInChildren<Toggle>();
                Assert.Equal(new[] { "Football", "Handball", "Baseball" }, dropdown.options.ConvertAll(o => o.text));
                Assert.Equal("Baseball", choices[2].GetComponentInChildren<Text>().text);
                // The Value text shows the option whose value matches the current parameter.
                Assert.Equal("Football", shown.text);

                // Both blocks are bound to sport. After one frame, a change made through the
                // dropdown moves the checked toggle, and a click on a toggle moves the dropdown
                // back.
                dropdown.value = 2;
                EngineHost.Step();
                Assert.Equal(2, GPv3.GetParameter<int>("sport"));
                Assert.Equal("Baseball", shown.text);
                Assert.True(choices[2].isOn && !choices[0].isOn);

                Click(choices[1]);
                EngineHost.Step();
                Assert.Equal(1, GPv3.GetParameter<int>("sport"));
                Assert.True(dropdown.value == 1 && !choices[2].isOn);
            }
            finally
            {
                sport.options = options;
            }
        }

        [Fact]
        public void DropdownBlock_MatchesTheParameterToTheOptionValues()
        {
            var rig = TestHost.StartScene();
            // The option values skip 1, so the dropdown index and the parameter differ. Parameter
            // 2 is basketball at index 1, and index 2 is baseball, which writes 3.
            GPv3.GetParameterConstraint("sport").options = new Dictionary<string, string> { { "football", "0" }, { "basketball", "2" }, { "baseball", "3" } };
            var block = Add<DropdownBlock>("SportDropdown");
            block.parameterKey = "sport";
            Add<Text>("Label", block);
            var shown = Add<Text>("Value", block);
            var dropdown = Add<Dropdown>("Dropdown", block);
            GPv3.TrySetParameter("sport", 2);
            EngineHost.Step();
            Assert.Equal(1, dropdown.value);

            dropdown.value = 2;
            EngineHost.Step();
            Assert.Equal(3, GPv3.GetParameter<int>("sport"));
            Assert.Equal("Baseball", shown.text);
        }

        [Fact]
        public void MinMaxSliderBlock_KeepsTheMinimalDistanceBetweenItsParameters()
        {
            var rig = TestHost.StartScene();
            var block = Add<MinMaxSliderBlock>("Trajectory");
            block.min_parameterKey = "trajectory_height";
            block.max_parameterKey = "trajectory_lateral_distribution";
            block.minimalDistance = 20f;
            var min = AddSlider("SliderMin", block);
            AddSlider("SliderMax", block);
            var labelMin = Add<Text>("LabelMin", block);
            var labelMax = Add<Text>("LabelMax", block);
            EngineHost.Step();

            // Moving min above max pushes max up by the minimal distance.
            min.value = 14f;
            EngineHost.Step();
            // The slider at 14 writes 70 to the min parameter, and the max parameter becomes 70 +
            // 20 = 90.
            Assert.Equal(70f, GPv3.GetParameter<float>("trajectory_height"), 4);
            Assert.Equal(90f, GPv3.GetParameter<float>("trajectory_lateral_distribution"), 4);
            Assert.Equal("70 <size=16>%</size>", labelMin.text);
            Assert.Equal("90 <size=16>%</size>", labelMax.text);
            // Once the values are 70 and 90, the min label sits left of the max label.
            Assert.True(labelMin.rectTransform.anchoredPosition.x < labelMax.rectTransform.anchoredPosition.x);

            // The shared range reaches the larger maximum (45 and 100), and a step of 0 is no step.
            GPv3.GetParameterConstraint("trajectory_lateral_angle").step = 0f;
            GPv3.GetParameterConstraint("bomb_percent").step = 0f;
            var spread = Add<MinMaxSliderBlock>("Spread");
            spread.min_parameterKey = "trajectory_lateral_angle";
            spread.max_parameterKey = "bomb_percent";
            AddSlider("SliderMin", spread);
            var spreadMax = AddSlider("SliderMax", spread);
            Add<Text>("LabelMin", spread);
            Add<Text>("LabelMax", spread);
            EngineHost.Step();
            // With no step, the slider value is written as it is, so 80.5 keeps its half. The
            // value also lies past trajectory_lateral_angle's 45, which only the shared range
            // allows.
            spreadMax.value = 80.5f;
            EngineHost.Step();
            Assert.Equal(80.5f, GPv3.GetParameter<float>("bomb_percent"), 4);
        }

        [Fact]
        public void ResultButtonAndLocalization_ShowTranslatedTermsAndValues()
        {
            var rig = TestHost.StartScene();
            // The result is set before the block exists, so the block has to read it when it
            // starts.
            GPv3.TrySetResult("total_success_rate", 62.5f);
            var result = Add<ResultBlock>("SuccessRate");
            result.resultKey = "total_success_rate";
            var resultLabel = Add<Text>("Label", result);
            var resultValue = Add<Text>("Value", result);
            var buttonBlock = Add<ButtonBlock>("StartBlock");
            buttonBlock.labelTerm = "start_button_label";
            var button = AddButton("Button", buttonBlock);
            int clicks = 0;
            // ButtonBlock has its own OnClick event, raised when its child Button is clicked.
            buttonBlock.OnClick.AddListener(() => clicks++);
            // Inactive until the term is set, as a loaded object has its fields before Awake.
            var title = Add<Text>("Title");
            title.gameObject.SetActive(false);
            title.gameObject.AddComponent<Localization>().term = "ball_speed";
            title.gameObject.SetActive(true);
            EngineHost.Step();
            Assert.Equal("Success rate", resultLabel.text);
            Assert.Equal("62.5 <size=16>%</size>", resultValue.text);
            // The term start_button_label translates to START.
            Assert.Equal("START", button.GetComponentInChildren<Text>().text);
            Assert.Equal("Ball speed", title.text);

            Click(button);
            // Click runs the handlers synchronously, so the count is checked without a step.
            Assert.Equal(1, clicks);
        }

        [Fact]
        public void UnblockingInput_EveryCallerOfAFrameSeesTheKeyDown()
        {
            var rig = TestHost.StartScene();
            // GetKeyDown on this reader is asked twice in the same frame, and both calls must
            // report the press.
            var input = new Solvira.Utility.Inputs.UnblockingInput();
            Input.SetKey(KeyCode.Space, true);
            Input.SetKey(KeyCode.JoystickButton7, true);
            EngineHost.Step();
            Assert.True(input.GetKeyDown(KeyCode.Space));
            // Sleep lets wall-clock time pass without a new frame. The second call thus checks
            // that the key down holds for the whole frame, not only for the first caller.
            System.Threading.Thread.Sleep(1);
            Assert.True(input.GetKeyDown(KeyCode.Space));
            // Key codes above the number of KeyCode members are polled too.
            Assert.True(input.GetKeyDown(KeyCode.JoystickButton7));
        }

        [Fact]
        public void OptimizedLayoutGroup_ChildDestroyedWithoutCountDetection()
        {
            var rig = TestHost.StartScene();
            var list = Add<RectTransform>("List");
            Add<Text>("Row1", list);
            var last = Add<Text>("Row2", list);
            // With childCountChanged false, the group is not told that its child count changed, so
            // it has to cope on its own with the last row being destroyed.
            list.gameObject.AddComponent<OptimizedVerticalLayoutGroup>().childCountChanged = false;
            TestHost.Steps(3);
            UnityEngine.Object.Destroy(last.gameObject);
            TestHost.Steps(3);
            // The log that TestHost collects must hold no out-of-range message once the destroyed
            // row is gone.
            Assert.False(TestHost.Logged("ArgumentOutOfRange"));
        }

        [Fact]
        public void Recenter_PutsTheCameraOnTheBasePose()
        {
            var rig = TestHost.StartScene();
            // The base sits at (1, 0, 2) with yaw 90, which in Unity faces +x, and the rig is
            // parented to it.
            var basePose = new GameObject("Base").transform;
            basePose.position = new Vector3(1f, 0f, 2f);
            basePose.eulerAngles = new Vector3(0f, 90f, 0f);
            rig.transform.SetParent(basePose, false);
            // The scene may already carry the component, so it is added only if missing.
            if (!rig.GetComponent<SteamVR_Recenter>()) rig.AddComponent<SteamVR_Recenter>();
            var camera = Camera.main.transform;
            EngineHost.Step();

            // The first tracked pose, then the key, then the static call recenter.
            MoveHead(camera, 0.4f, 30f);
            EngineHost.Step();
            AssertOnBase(camera);
            MoveHead(camera, -0.3f, -70f);
            // This is the recenter key from the project's package data, held for one frame by
            // TestHost.Press.
            TestHost.Press(Projects.GetProject().PackageData.recenter_KeyCode);
            AssertOnBase(camera);
            MoveHead(camera, 0.2f, 150f);
            SteamVR_Recenter.Recenter();
            AssertOnBase(camera);
        }

        static void MoveHead(Transform camera, float x, float yaw)
        {
            // Head height stays 1.6 while x and z move, so a recentered camera lands on the base's
            // x and z at that height.
            camera.localPosition = new Vector3(x, 1.6f, x - 0.5f);
            // The 10 degree pitch does not affect the check, which projects forward onto the
            // ground plane.
            camera.localEulerAngles = new Vector3(10f, yaw, 0f);
        }

        static void AssertOnBase(Transform camera)
        {
            // The base position (1, 0, 2) plus the head height of 1.6.
            Assert.True(Vector3.Distance(new Vector3(1f, 1.6f, 2f), camera.position) < 1e-4f, camera.position.ToString());
            // Forward, projected onto x and z, must point along +x, which is the base's forward at
            // yaw 90, to two decimals of a degree.
            Assert.Equal(0f, Vector2.SignedAngle(new Vector2(camera.forward.x, camera.forward.z), Vector2.right), 2);
        }

        [Fact]
        public void FpsPanel_KeyTogglesItAndTheLabelShowsTheRate()
        {
            var rig = TestHost.StartScene();
            // The panel comes from the package's template. The Label's parent is the object the
            // key shows and hides.
            var fps = UnityEngine.Object.Instantiate(SolviraPackageResources.Instance.template_FPSPanel);
            var panel = fps.Label.transform.parent.gameObject;
            var key = Projects.GetProject().PackageData.FPSPanel_KeyCode;
            TestHost.Steps(10);
            Assert.False(panel.activeSelf);

            TestHost.Press(key);
            Assert.True(panel.activeSelf);
            // At the default frame of 1/90 s, the rate reads 90 in green.
            Assert.Equal("FPS: 90", fps.Label.text);
            Assert.Equal(Color.green, fps.Label.color);
            // 70 frames of 1/45 s bring the reading to 45, shown in red.
            TestHost.Steps(70, 1f / 45f);
            Assert.Equal("FPS: 45", fps.Label.text);
            Assert.Equal(Color.red, fps.Label.color);

            TestHost.Press(key);
            Assert.False(panel.activeSelf);
        }

        [Fact]
        public void MirrorView_FollowsTheMainCameraOnTheSecondDisplay()
        {
            var rig = TestHost.StartScene();
            var mirror = UnityEngine.Object.Instantiate(SolviraPackageResources.Instance.template_MirrorView);
            var main = Camera.main;
            // The near clip and the rig position are set to values that can be told apart, so that
            // copying them can be checked.
            main.nearClipPlane = 0.05f;
            rig.transform.position = new Vector3(1f, 0f, 2f);
            main.transform.localPosition = new Vector3(0f, 1.6f, 0f);
            main.transform.localEulerAngles = new Vector3(0f, 45f, 0f);
            EngineHost.Step();

            var screen = mirror.screenCamera;
            // The screen camera renders on display index 1, the second display, with the main
            // camera's near clip. It draws into a texture of screen size and must match the main
            // camera's world pose.
            Assert.True(screen.targetDisplay == 1 && screen.nearClipPlane == 0.05f);
            Assert.Same(mirror.renderTexture, screen.targetTexture);
            Assert.True(mirror.renderTexture.width == Screen.width && mirror.renderTexture.height == Screen.height);
            Assert.True(Vector3.Distance(main.transform.position, screen.transform.position) < 1e-4f);
            Assert.True(Quaternion.Angle(main.transform.rotation, screen.transform.rotation) < 0.01f);
        }

        [Fact]
        public void ScreenMode_MovesTheViewToTheSecondDisplayWhenThePatientManagerAsks()
        {
            var rig = TestHost.StartScene();
            // The flags are cleared here so ScreenMode runs its check in this test, and again in
            // finally so later tests do the same.
            ClearScreenMode();
            var displays = Display.displays;
            try
            {
                // The patient manager link hands over SCREEN_MODE as true.
                PatientManagerLink.With("{\"SCREEN_MODE\": true}", pm =>
                {
                    // Two displays, so that there is a second one for the view to move to.
                    Display.displays = new[] { new Display(1920, 1080), new Display(1280, 1024) };
                    var tool = new GameObject("[Tool] ScreenMode").AddComponent<ScreenMode>();
                    // The tool sets up its camera over several frames, and up to 15 s of
                    // wall-clock time is allowed.
                    Assert.True(TestHost.StepUntil(() => tool.secCamera != null, 15));

                    var main = Camera.main;
                    // The second display is activated at 60 Hz, and the main camera gets a local
                    // height of 1.7.
                    Assert.True(Display.displays[1].active && Display.displays[1].refreshRate == 60);
                    Assert.Equal(new Vector3(0f, 1.7f, 0f), main.transform.localPosition);
                    Assert.Same(main.transform, tool.secCamera.transform.parent);
                    Assert.True(tool.secCamera.targetDisplay == 1 && tool.secCamera.stereoTargetEye == StereoTargetEyeMask.None);
                    // The tool turns vsync off and sets a target of 90 fps.
                    Assert.True(QualitySettings.vSyncCount == 0 && Application.targetFrameRate == 90);
                });
            }
            finally
            {
                ClearScreenMode();
                Display.displays = displays;
                // vSyncCount goes back to 1, since the tool turned it off.
                QualitySettings.vSyncCount = 1;
            }
        }
    }
}
