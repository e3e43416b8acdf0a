/*
 * Drives the patient-manager link end to end. Each test runs inside PatientManagerLink.With, which
 * starts a node process that serves the Session JSON on a free local port and points Communication
 * at it. Commands typed into that process with pm.Type reach the program as incoming events. The
 * lines the process prints let the tests check what the program sent, through pm.Received,
 * pm.Events and pm.Payload. Each test first waits with TestHost.StepUntil until
 * Communication.CommunicationEtablished is true, and only then sends or checks anything. Listeners
 * added to Communication or ExerciseState events, and ExerciseState's session state, are removed
 * or put back in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Solvira;
using Solvira.PatientManager;
using Solvira.PatientManager.Settings;
using Solvira.Tools;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The patient-manager link (issue B) against the stand-in in stubs/patient-manager, started
    /// as a child process on a free local port with a session file of the test's own.
    /// </summary>
    public class PatientManagerTests
    {
        /// <summary>
        /// One zone object as JSON. It is used inside Session and, unchanged, as the expected
        /// output in ObjectParameter_GoesBackOutAsItsJson, so the program must write it back with
        /// exactly the same text, numbers included.
        /// </summary>
        const string Zones = "[{\"Id\":1,\"Height\":0.2,\"Width\":0.3,\"CenterX\":-0.1,\"CenterY\":0.5,\"Limb\":2,\"MissedBalls\":0,\"HitBalls\":4}]";
        /// <summary>
        /// The session the link process serves holds an int, a float written as 2, a bool, another
        /// int and an object parameter. The first test checks that spawn_rate still arrives as a
        /// float.
        /// </summary>
        const string Session = "{\"SESSION_DURATION\":60,\"spawn_rate\":2,\"visual_aid\":false,\"ball_speed\":60,\"sport\":2,\"circle_zone_params\":" + Zones + "}";

        /// <summary>
        /// Reaches ExerciseState's session state, to leave it as it was found.
        /// </summary>
        class State : ExerciseState
        {
            /// <summary>
            /// _state is reachable only from ExerciseState and its subclasses. This property lets
            /// the tests save it before they run and restore it afterwards.
            /// </summary>
            public static ApplicationState Value { get => _state; set => _state = value; }
        }

        [Fact]
        public void Initialize_SetsEachKeyWithItsDeclaredTypeAndEstablishes()
        {
            TestHost.StartScene();
            int initialized = 0;
            // Counts OnInitialization calls. The test expects exactly one after the link is
            // established, so a second initialization would fail it.
            UnityAction count = () => initialized++;
            Communication.OnInitialization.AddListener(count);
            try
            {
                PatientManagerLink.With(Session, pm =>
                {
                    Assert.True(TestHost.StepUntil(() => Communication.CommunicationEtablished));
                    Assert.Equal(1, initialized);
                    // Assert.IsType checks the exact type of the boxed value. SESSION_DURATION
                    // must be an int, spawn_rate a float even though the JSON reads 2, and
                    // visual_aid a bool.
                    Assert.Equal(60, Assert.IsType<int>(GPv3.GetParameterTuple("SESSION_DURATION").Value));
                    Assert.Equal(2f, Assert.IsType<float>(GPv3.GetParameterTuple("spawn_rate").Value));
                    Assert.False(Assert.IsType<bool>(GPv3.GetParameterTuple("visual_aid").Value));
                });
            }
            finally
            {
                Communication.OnInitialization.RemoveListener(count);
            }
        }

        [Fact]
        public void TypedSet_ReachesGPv3AndFiresOnParameterUpdate()
        {
            TestHost.StartScene();
            var updated = new List<string>();
            // The list is locked both here and in the wait below, because it is shared between the
            // event handler and the polling.
            UnityAction<string> record = key => { lock (updated) updated.Add(key); };
            Communication.OnParameterUpdate.AddListener(record);
            try
            {
                PatientManagerLink.With(Session, pm =>
                {
                    Assert.True(TestHost.StepUntil(() => Communication.CommunicationEtablished));
                    // The unknown key goes first. The later checks, that spawn_rate still updates
                    // and that no NullReferenceException was logged, show that it does not break
                    // the handling of what follows.
                    pm.Type("set unknown_key 1");
                    pm.Type("set spawn_rate 2.5");
                    Assert.True(TestHost.StepUntil(() => { lock (updated) return updated.Contains("spawn_rate"); }));
                    Assert.Equal(2.5f, GPv3.GetParameter<float>("spawn_rate"));
                    Assert.False(TestHost.Logged("NullReferenceException"));
                });
            }
            finally
            {
                Communication.OnParameterUpdate.RemoveListener(record);
            }
        }

        [Fact]
        public void Actions_RecenterTheRigAndReachTheExerciseState()
        {
            TestHost.StartScene();
            // Recenter must bring this transform above the origin and turn it to face +z.
            var camera = Camera.main.transform;
            // Past the game's calibration at 0.5 s and the recenter tool's one on the first pose.
            TestHost.Steps(60);
            camera.localPosition = new Vector3(0.3f, 1.6f, 0.2f);
            TestHost.Steps(1);

            // ExerciseState, added as the bootstrap adds it, and the exercise's GameState follow
            // the actions; ExerciseState's own events tell what it did, in order.
            new GameObject("[Tool] ExerciseState").AddComponent<ExerciseState>();
            var game = PersistentSingleton<GameState>.Instance;
            var raised = new List<string>();
            // The events are listed in the order the test types them. The final assertion compares
            // raised with these keys in their enumeration order.
            var events = new Dictionary<string, UnityEvent> { ["play"] = ExerciseState.onPlay, ["pause"] = ExerciseState.onPause, ["stop"] = ExerciseState.onStop, ["quit"] = ExerciseState.onQuit };
            // One delegate is kept per event so the finally block can remove exactly these
            // listeners.
            var listeners = events.ToDictionary(e => e.Key, e => (UnityAction)(() => raised.Add(e.Key)));
            foreach (var e in events) e.Value.AddListener(listeners[e.Key]);
            // Saved before any action changes it, and restored in finally.
            var state = State.Value;
            try
            {
                PatientManagerLink.With(Session, pm =>
                {
                    Assert.True(TestHost.StepUntil(() => Communication.CommunicationEtablished));
                    camera.localPosition = new Vector3(1f, 1.5f, -0.5f);
                    // The head is moved to (1, 1.5, -0.5) and turned 70 degrees about y, so
                    // recenter must undo both a horizontal offset and a yaw. Height is not checked
                    // afterwards.
                    camera.localRotation = Quaternion.Euler(0, 70, 0);
                    pm.Type("recenter");
                    Assert.True(TestHost.StepUntil(() => new Vector2(camera.position.x, camera.position.z).magnitude < 1e-4f && Mathf.Abs(camera.forward.x) < 1e-4f));
                    Assert.True(camera.forward.z > 0.99f);

                    pm.Type("play");
                    // Each of play and pause is awaited through GameState before the next command,
                    // so the program handles them in order.
                    Assert.True(TestHost.StepUntil(() => !game.IsPaused()));
                    pm.Type("pause");
                    Assert.True(TestHost.StepUntil(() => game.IsPaused()));
                    pm.Type("stop");
                    pm.Type("quit");
                    // Stop and quit are sent back to back. The wait needs all four events raised
                    // and the engine's quit request.
                    Assert.True(TestHost.StepUntil(() => raised.Count == 4 && EngineHost.QuitRequested));
                    // Assert.Equal on sequences compares element by element, so each event must
                    // have been raised once, in the order play, pause, stop, quit.
                    Assert.Equal(events.Keys, raised);
                    Assert.True(game.IsQuit());
                });
            }
            finally
            {
                foreach (var e in events) e.Value.RemoveListener(listeners[e.Key]);
                State.Value = state;
            }
        }

        [Fact]
        public void Senders_ReachTheStandInAndQuitUploadsTheSession()
        {
            TestHost.StartScene();
            var state = State.Value;
            try
            {
                PatientManagerLink.With(Session, pm =>
                {
                    Assert.True(TestHost.StepUntil(() => Communication.CommunicationEtablished));
                    // A result set before sending, so the payloads below can be recognised by
                    // left_hand_hits being 3.
                    GPv3.SetResult("left_hand_hits", 3);
                    // The expected deviceSettings payload: a one-element array holding the
                    // detector output.
                    string devices = JsonConvert.SerializeObject(new[] { DeviceSettings.Singleton.ToDeviceDetectorOutput() });

                    Communication.UpdateAllParameters();
                    // The null-conditional chain makes the wait return false instead of throwing
                    // while no matching line has arrived yet.
                    Assert.True(TestHost.StepUntil(() => pm.Payload("parameter@update")?[0]?["ball_speed"]?.Value<int>() == 60));
                    // The full update must carry every parameter key, in the order GPv3 lists
                    // them.
                    Assert.Equal(GPv3.GetParameterKeys(), ((JObject)pm.Payload("parameter@update")[0]).Properties().Select(p => p.Name));
                    Communication.UpdateAllResults();
                    Assert.True(TestHost.StepUntil(() => pm.Payload("result@update")?[0]?["left_hand_hits"]?.Value<int>() == 3));
                    Assert.Equal(GPv3.GetResultKeys(), ((JObject)pm.Payload("result@update")[0]).Properties().Select(p => p.Name));

                    // The expected lines show what each call sends. Selective updates send only
                    // the named keys, in call order. Clear sends the names as one array. Actions
                    // without an argument send an empty array.
                    Expect(pm, () => Communication.UpdateParameters("ball_speed", "sport"), "parameter@update [{\"ball_speed\":60,\"sport\":2}]");
                    Expect(pm, () => Communication.UpdateResults("left_hand_hits"), "result@update [{\"left_hand_hits\":3}]");
                    Expect(pm, () => Communication.AppendResults("left_hand_hits"), "result@append [{\"left_hand_hits\":3}]");
                    Expect(pm, () => Communication.ClearResults("left_hand_hits", "time_elapsed"), "result@clear [[\"left_hand_hits\",\"time_elapsed\"]]");
                    Expect(pm, Communication.GenerateNewSession, "action@session.generate []");
                    Expect(pm, () => Communication.SetGenerateSessionAtEnd(true), "action@session.generateSessionAtEnd [true]");
                    Expect(pm, () => Communication.SetDeviceSettings(DeviceSettings.Singleton), "deviceSettings@update " + devices);

                    // On quit, with ExerciseState added as the bootstrap's tools are, last: after the
                    // game's own upload (results, then parameters), its CreateSession sends the
                    // parameters then the results, before the program ends and its link closes.
                    new GameObject("[Tool] ExerciseState").AddComponent<ExerciseState>();
                    // Changed to 70 just before quitting, so the last parameter@update can be told
                    // apart from the earlier ones at 60.
                    GPv3.SetParameter("ball_speed", 70);
                    Application.Quit();
                    Assert.True(TestHost.StepUntil(() => EngineHost.QuitRequested));
                    PatientManagerLink.Close();
                    // The last two events printed must be parameter@update then result@update,
                    // with ball_speed at 70. pm.ToString() supplies the whole log as the failure
                    // message.
                    Assert.True(TestHost.StepUntil(() => pm.Events().TakeLast(2).SequenceEqual(new[] { "parameter@update", "result@update" })
                        && pm.Payload("parameter@update")[0]["ball_speed"].Value<int>() == 70), pm.ToString());
                    // The final result payload must hold every result key, not only the one the
                    // test set.
                    Assert.Equal(GPv3.GetResultKeys(), ((JObject)pm.Payload("result@update")[0]).Properties().Select(p => p.Name));
                });
            }
            finally
            {
                State.Value = state;
            }
        }

        [Fact]
        public void ObjectParameter_GoesBackOutAsItsJson()
        {
            TestHost.StartScene();
            PatientManagerLink.With(Session, pm =>
            {
                Assert.True(TestHost.StepUntil(() => Communication.CommunicationEtablished));
                // The object parameter must go out as the same JSON it came in as, not as a string
                // and not with reformatted numbers.
                Expect(pm, () => Communication.UpdateParameters("circle_zone_params"), "parameter@update [{\"circle_zone_params\":" + Zones + "}]");
            });
        }

        /// <summary>
        /// Sends, then steps the engine until the process has printed exactly that line. The line
        /// also serves as the failure message.
        /// </summary>
        static void Expect(PatientManagerStandIn pm, Action send, string line)
        {
            send();
            Assert.True(TestHost.StepUntil(() => pm.Received(line)), line);
        }
    }
}
