using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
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
        const string Zones = "[{\"Id\":1,\"Height\":0.2,\"Width\":0.3,\"CenterX\":-0.1,\"CenterY\":0.5,\"Limb\":2,\"MissedBalls\":0,\"HitBalls\":4}]";
        const string Session = "{\"SESSION_DURATION\":60,\"spawn_rate\":2,\"visual_aid\":false,\"ball_speed\":60,\"sport\":2,\"circle_zone_params\":" + Zones + "}";

        /// <summary>
        /// Reaches the link's socket, which Communication keeps to itself and its subclasses.
        /// </summary>
        class Link : Communication
        {
            public static SocketIOClient.SocketIO Socket { get => socketClient; set => socketClient = value; }
        }

        /// <summary>
        /// Reaches ExerciseState's session state, to leave it as it was found.
        /// </summary>
        class State : ExerciseState
        {
            public static ApplicationState Value { get => _state; set => _state = value; }
        }

        static readonly FieldInfo s_Established = typeof(Communication).GetField("_communicationEtablished", BindingFlags.NonPublic | BindingFlags.Static);

        [Fact]
        public void Initialize_SetsEachKeyWithItsDeclaredTypeAndEstablishes()
        {
            TestHost.StartScene();
            int initialized = 0;
            UnityAction count = () => initialized++;
            Communication.OnInitialization.AddListener(count);
            try
            {
                WithLink(Session, pm =>
                {
                    Assert.True(TestHost.StepUntil(() => Communication.CommunicationEtablished));
                    Assert.Equal(1, initialized);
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
            UnityAction<string> record = key => { lock (updated) updated.Add(key); };
            Communication.OnParameterUpdate.AddListener(record);
            try
            {
                WithLink(Session, pm =>
                {
                    Assert.True(TestHost.StepUntil(() => Communication.CommunicationEtablished));
                    pm.Type("set spawn_rate 2.5");
                    Assert.True(TestHost.StepUntil(() => { lock (updated) return updated.Contains("spawn_rate"); }));
                    Assert.Equal(2.5f, GPv3.GetParameter<float>("spawn_rate"));
                });
            }
            finally
            {
                Communication.OnParameterUpdate.RemoveListener(record);
            }
        }

        [Fact]
        public void Actions_RecenterTheRigAndRaiseTheirEvents()
        {
            TestHost.StartScene();
            var camera = Camera.main.transform;
            // Past the game's calibration at 0.5 s and the recenter tool's one on the first pose.
            TestHost.Steps(60);
            camera.localPosition = new Vector3(0.3f, 1.6f, 0.2f);
            TestHost.Steps(1);

            var raised = new List<string>();
            var events = new Dictionary<string, UnityEvent> { ["play"] = Communication.OnPlay, ["pause"] = Communication.OnPause, ["stop"] = Communication.OnStop, ["quit"] = Communication.OnQuit };
            var listeners = events.ToDictionary(e => e.Key, e => (UnityAction)(() => { lock (raised) raised.Add(e.Key); }));
            foreach (var e in events) e.Value.AddListener(listeners[e.Key]);
            try
            {
                WithLink(Session, pm =>
                {
                    Assert.True(TestHost.StepUntil(() => Communication.CommunicationEtablished));
                    camera.localPosition = new Vector3(1f, 1.5f, -0.5f);
                    camera.localRotation = Quaternion.Euler(0, 70, 0);
                    pm.Type("recenter");
                    Assert.True(TestHost.StepUntil(() => new Vector2(camera.position.x, camera.position.z).magnitude < 1e-4f && Mathf.Abs(camera.forward.x) < 1e-4f));
                    Assert.True(camera.forward.z > 0.99f);

                    foreach (string action in events.Keys) pm.Type(action);
                    Assert.True(TestHost.StepUntil(() => { lock (raised) return raised.Count == 4; }));
                    Assert.Equal(events.Keys, raised);
                });
            }
            finally
            {
                foreach (var e in events) e.Value.RemoveListener(listeners[e.Key]);
            }
        }

        [Fact]
        public void Senders_ReachTheStandInAndQuitUploadsTheSession()
        {
            TestHost.StartScene();
            var state = State.Value;
            try
            {
                WithLink(Session, pm =>
                {
                    Assert.True(TestHost.StepUntil(() => Communication.CommunicationEtablished));
                    GPv3.SetResult("left_hand_hits", 3);
                    string devices = JsonConvert.SerializeObject(new[] { DeviceSettings.Singleton.ToDeviceDetectorOutput() });

                    Communication.UpdateAllParameters();
                    Assert.True(TestHost.StepUntil(() => pm.Payload("parameter@update")?[0]?["ball_speed"]?.Value<int>() == 60));
                    Assert.Equal(GPv3.GetParameterKeys(), ((JObject)pm.Payload("parameter@update")[0]).Properties().Select(p => p.Name));
                    Communication.UpdateAllResults();
                    Assert.True(TestHost.StepUntil(() => pm.Payload("result@update")?[0]?["left_hand_hits"]?.Value<int>() == 3));
                    Assert.Equal(GPv3.GetResultKeys(), ((JObject)pm.Payload("result@update")[0]).Properties().Select(p => p.Name));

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
                    GPv3.SetParameter("ball_speed", 70);
                    Application.Quit();
                    Assert.True(TestHost.StepUntil(() => EngineHost.QuitRequested));
                    Link.Socket.Dispose();
                    Link.Socket = null;
                    Assert.True(TestHost.StepUntil(() => pm.Events().TakeLast(2).SequenceEqual(new[] { "parameter@update", "result@update" })
                        && pm.Payload("parameter@update")[0]["ball_speed"].Value<int>() == 70), pm.ToString());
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
            WithLink(Session, pm =>
            {
                Assert.True(TestHost.StepUntil(() => Communication.CommunicationEtablished));
                Expect(pm, () => Communication.UpdateParameters("circle_zone_params"), "parameter@update [{\"circle_zone_params\":" + Zones + "}]");
            });
        }

        [Fact]
        public void NoPatientManager_IsReported()
        {
            TestHost.StartScene();
            WithLink(null, pm => Assert.True(TestHost.StepUntil(() => TestHost.Logged("No patient manager answers\n" + Communication.EntryPoint), 10)));
        }

        static void Expect(StandIn pm, Action send, string line)
        {
            send();
            Assert.True(TestHost.StepUntil(() => pm.Received(line)), line);
        }

        /// <summary>
        /// Starts the stand-in (none when session is null: a port where nothing listens) and the
        /// link as the bootstrap does after the licence check; then closes the link and puts the
        /// link's statics and GPv3's values back as they were.
        /// </summary>
        static void WithLink(string session, Action<StandIn> test)
        {
            string entryPoint = Communication.EntryPoint;
            var socket = Link.Socket;
            object established = s_Established.GetValue(null);
            // GPv3's values outlive a reload (the loader keeps the parsed files), so they are kept
            // here and put back.
            var parameters = GPv3.GetParametersConstraints().ToDictionary(p => p.Key, p => p.Value.value);
            var results = GPv3.GetResultsConstraints().ToDictionary(r => r.Key, r => r.Value.@default);
            s_Established.SetValue(null, false);
            using var pm = new StandIn(session);
            try
            {
                Communication.EntryPoint = "http://localhost:" + pm.Port + "/";
                Communication.Initialize();
                test(pm);
            }
            finally
            {
                if (Link.Socket != socket) Link.Socket?.Dispose();
                Link.Socket = socket;
                Communication.EntryPoint = entryPoint;
                s_Established.SetValue(null, established);
                foreach (var (key, value) in parameters) GPv3.GetParameterConstraint(key).value = value;
                foreach (var (key, value) in results) GPv3.GetResultConstraints(key).@default = value;
            }
        }

        /// <summary>
        /// The stand-in as a child process; keeps the lines it prints.
        /// </summary>
        sealed class StandIn : IDisposable
        {
            readonly List<string> _lines = new List<string>();
            readonly string _folder = Path.Combine(Path.GetTempPath(), "pm-link-" + Guid.NewGuid().ToString("N"));
            readonly Process _process;
            public readonly int Port;

            public StandIn(string session)
            {
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                Port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                if (session == null) return;

                Directory.CreateDirectory(_folder);
                File.WriteAllText(Path.Combine(_folder, "session.json"), session);
                var start = new ProcessStartInfo("node") { WorkingDirectory = Example.Scene.Root, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
                foreach (string arg in new[] { "stubs/patient-manager/server.js", Path.Combine(_folder, "session.json"), "--store", Path.Combine(_folder, "store.json"), "--port", Port.ToString() })
                    start.ArgumentList.Add(arg);
                _process = Process.Start(start);
                _process.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (_lines) _lines.Add(e.Data); };
                _process.ErrorDataReceived += (sender, e) => { if (e.Data != null) lock (_lines) _lines.Add("# stderr " + e.Data); };
                _process.BeginOutputReadLine();
                _process.BeginErrorReadLine();
                if (!TestHost.StepUntil(() => Received("# listening " + Port), 10))
                {
                    Dispose();
                    Assert.Fail("The stand-in did not start: " + this);
                }
            }

            /// <summary>
            /// The names of the events received, in order.
            /// </summary>
            public List<string> Events()
            {
                lock (_lines) return _lines.Where(l => !l.StartsWith("#")).Select(l => l.Split(' ')[0]).ToList();
            }

            public override string ToString()
            {
                lock (_lines) return string.Join("\n", _lines);
            }

            public bool Received(string line)
            {
                lock (_lines) return _lines.Contains(line);
            }

            /// <summary>
            /// The payload of the last event of that name received, or null.
            /// </summary>
            public JArray Payload(string eventName)
            {
                string line;
                lock (_lines) line = _lines.LastOrDefault(l => l.StartsWith(eventName + " "));
                return line == null ? null : JArray.Parse(line.Substring(eventName.Length + 1));
            }

            public void Type(string command)
            {
                _process.StandardInput.WriteLine(command);
                _process.StandardInput.Flush();
            }

            public void Dispose()
            {
                if (_process != null)
                {
                    try { _process.Kill(true); _process.WaitForExit(5000); } catch (InvalidOperationException) { }
                    _process.Dispose();
                }
                if (Directory.Exists(_folder)) Directory.Delete(_folder, true);
            }
        }
    }
}
