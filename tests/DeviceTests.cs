/*
 * Checks the external-device layer against the hardware server built from stubs/hardware-server
 * and run as a child process: its output lines are recorded so tests can see which API calls
 * reached it, and lines on its input, such as "load", set the plate's readings. DeviceProgram
 * starts the scene, resets static state left by earlier tests, swaps in a copy of PackageData with
 * the chosen device usages and calls the private ImportDevices; tests then step frames until a
 * condition holds, within WaitFor's 15 s limit. ServerEasy is also run in process and fed raw
 * bytes through RawClient, and trackers run against a CVRSystem whose devices the test sets.
 * SettingsTurn, the class fixture, holds a lock file for the whole class so runs sharing the
 * machine-wide hw_server.settings do not overlap.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using ServerEasy;
using ServerEasy.Internal;
using Solvira.Device.External;
using Solvira.Device.External.DataStructures;
using Solvira.Device.External.Platform;
using Solvira.Device.External.UI;
using Solvira.Device.Tracker;
using Solvira.PatientManager.Settings;
using Solvira.Tools;
using Solvira.Utility.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Valve.VR;
using Xunit;
using Object = UnityEngine.Object;
using SocketType = ServerEasy.SocketType;

namespace Tests
{
    /// <summary>
    /// Issue D's jobs: the hardware-server link, the device facades, manual control, the device UI,
    /// ServerEasy itself and the trackers. The devices run in the hardware-server stand-in
    /// (stubs/hardware-server), started here as a child process.
    /// </summary>
    public class DeviceTests : IClassFixture<DeviceTests.SettingsTurn>
    {
        /// <summary>
        /// Runs once per socket type.
        /// </summary>
        [Theory]
        [InlineData("TCP")]
        [InlineData("WebSocket")]
        public void Link_StartsStreamsNoticesLossAndStopsOnQuit(string socket)
        {
            using var first = new HardwareServerProcess(socket);
            // A second server, built but not started; when started it writes its own port to
            // hw_server.settings, where the program finds it after the first is gone.
            using var second = new HardwareServerProcess(socket, start: false);
            // Plate and motion platform required, surge optional.
            using var program = new DeviceProgram(Usage.Required, Usage.Required, Usage.Optionnal);
            var started = new List<(bool, bool)>();
            // The listener is added after DeviceProgram, whose constructor removes all OnStarted
            // listeners.
            ExternalDeviceManager.OnStarted.AddListener((allRequired, any) => started.Add((allRequired, any)));
            program.StepUntil(() => StaticVR.IsStarted() && MotionVR.IsStarted() && MotionVRPlus.IsStarted(), "the devices start");
            // Three more frames, so a second OnStarted call would show.
            program.Step(3);
            // Exactly one call, with all required devices started and at least one started.
            Assert.Equal(new[] { (true, true) }, started);
            foreach (string device in new[] { "StaticVR", "MotionVR", "MotionVRPlus" })
            {
                Assert.True(first.Received($"[API] {device}.Start"));
                // Each device's extended data streams at 90.
                Assert.True(first.Received($"[API] Stream.Start ({device}.GetExtendedData ,90)"));
            }

            // Killing the first server cuts the link.
            first.Dispose();
            program.StepUntil(() => !ExternalDeviceManager.IsCommunicationEtablished() && !StaticVR.IsConnected() && !MotionVR.IsConnected(), "the loss is noticed");
            second.Start();
            // The program reconnects to the second server.
            program.StepUntil(() => StaticVR.IsStarted() && MotionVR.IsStarted(), "the link comes back");
            program.Quit();
            foreach (string line in new[] { "[API] StaticVR.Stop", "[API] MotionVR.Stop", "[API] MotionVRPlus.Stop", "[API] Stream.Stop" })
                WaitFor(() => second.Received(line), line);
            // The reconnection did not raise OnStarted again.
            Assert.Single(started);
        }

        [Fact]
        public void Link_OnStartedCountsAStartedDeviceBesideUnusedOnes()
        {
            using var server = new HardwareServerProcess();
            // Only the plate is in use; the other two disabled devices must not hold back
            // OnStarted.
            using var program = new DeviceProgram(Usage.Required, Usage.Disabled, Usage.Disabled);
            var started = new List<(bool, bool)>();
            ExternalDeviceManager.OnStarted.AddListener((allRequired, any) => started.Add((allRequired, any)));
            program.StepUntil(() => started.Count > 0, "OnStarted");
            Assert.Equal(new[] { (true, true) }, started);
        }

        [Fact]
        public void Facades_ReturnTheStreamAndCommandsReachTheServer()
        {
            using var server = new HardwareServerProcess();
            // Weight 70 and centre of pressure (40, -60) mm; the asserts below also read feet at
            // (-100, 0) and (100, 30) mm.
            server.Input("load 70 40 -60 -100 0 100 30");
            using var program = new DeviceProgram(Usage.Required, Usage.Required, Usage.Required);
            // Before the platform's amplitudes arrive, angles give no movement.
            LogicalModifiers early = MotionVR.GetLogicalModifiersFromAngles(12, 6, 1);
            Assert.Equal(new[] { 0f, 0f, 0f }, new[] { early.Pitch, early.Roll, early.Heave });
            // Waits until the weight of 70 arrives.
            program.StepUntil(() => StaticVR.IsStarted() && MotionVR.IsStarted() && MotionVRPlus.IsStarted() && StaticVR.GetWeight() == 70, "the devices start");
            Near(new Vector2(40, -60), StaticVR.GetRealCoP());
            // The plate's scale of 200 mm in x and 300 mm in y: (40, -60) mm is (0.2, -0.2).
            Near(new Vector2(0.2f, -0.2f), StaticVR.GetCoP());
            // The reverse: 0.5 × 200 = 100 and -0.2 × 300 = -60.
            Near(new Vector2(100, -60), StaticVR.Convert.ToRealCoP(new Vector2(0.5f, -0.2f)));
            Assert.True(StaticVR.HasConsistentWeight() && StaticVR.HasMinimalWeight() && StaticVR.IsADualPlateSystem());
            // Left foot -100/200 = -0.5, 0/300 = 0; right foot 100/200 = 0.5, 30/300 = 0.1.
            Near(new Vector2(-0.5f, 0), StaticVR.GetLeftFootData().cop);
            Near(new Vector2(0.5f, 0.1f), StaticVR.GetRightFootData().cop);
            StaticVR.Tare();
            // A tare brings the weight to 0.
            program.StepUntil(() => StaticVR.GetWeight() == 0, "the tare");

            // Move is sent each frame until the server's stream reports it; a heave of 1.5 comes
            // back as 1.
            program.StepUntil(() => { MotionVR.Move(0.5f, -0.25f, 1.5f); return MotionVR.Pitch == 0.5f && MotionVR.Roll == -0.25f && MotionVR.Heave == 1; }, "the move");
            Assert.Equal(-0.25f, MotionVR.GetModifiers().Roll);
            // Once the amplitudes are known, 12° of pitch gives 0.5.
            Assert.Equal(0.5f, MotionVR.GetLogicalModifiersFromAngles(12, 0, 0).Pitch);
            // MoveRaw's pitch of 2 is reported as is.
            program.StepUntil(() => { MotionVR.MoveRaw(2, 0, 0); return MotionVR.Pitch == 2; }, "the raw move");
            // Array order, as the asserts read it: global, front, rear, left, right, top, bottom,
            // so global is 0.9, rear 0.7 and bottom 0.3.
            MotionVR.SetFactors(new[] { 0.9f, 0.8f, 0.7f, 0.6f, 0.5f, 0.4f, 0.3f });
            program.StepUntil(() => MotionVR.GetFactors().rear == 0.7f && MotionVR.GetFactors().bottom == 0.3f && MotionVR.GetFactor() == 0.9f, "the factors");
            MotionVR.SetFactor(0.75f);
            program.StepUntil(() => MotionVR.GetFactor() == 0.75f, "the factor");
            MotionVR.EnableFlexibleMode(false);
            // The mask's 0.5 on pitch halves a requested pitch of 1.
            MotionVR.SetFlexibleModeMask(0.5f, 1, 2);
            program.StepUntil(() => { MotionVR.Move(1, 0, 0); return MotionVR.IsFlexibleModeEnabled() && MotionVR.Pitch == 0.5f; }, "the flexible mode's mask");
            MotionVR.DisableFlexibleMode();
            program.StepUntil(() => !MotionVR.IsFlexibleModeEnabled(), "the flexible mode's end");
            MotionVR.SetEmergencyStop();
            // The emergency stop takes heave down to -1.
            program.StepUntil(() => MotionVR.IsEmergencyStopEnabled() && MotionVR.Heave == -1, "the emergency stop");
            MotionVR.MoveEmergencyStop_Top();
            // MoveEmergencyStop_Top takes heave up to 1.
            program.StepUntil(() => MotionVR.Heave == 1, "the emergency stop at the top");
            MotionVR.ReleaseEmergencyStop();
            program.StepUntil(() => !MotionVR.IsEmergencyStopEnabled(), "the release");

            MotionVRPlus.Move(0.5f, 1);
            // Surge 0.5 at speed 1.
            program.StepUntil(() => MotionVRPlus.Surge == 0.5f && MotionVRPlus.Speed == 1, "the surge");
            MotionVRPlus.MoveReal(800, 40);
            // MoveReal reports a speed of 0.1 while the surge keeps rising past 0.5.
            program.StepUntil(() => MotionVRPlus.Speed == 0.1f && MotionVRPlus.Surge > 0.5f, "the slow surge");
            MotionVRPlus.Cancel();
            // Thirty real-time frames let the cancelled move settle; equal surges thirty frames
            // apart show it has stopped short of 1.
            program.Step(30, realTime: true);
            float surge = MotionVRPlus.Surge;
            program.Step(30, realTime: true);
            Assert.True(MotionVRPlus.Surge == surge && surge < 1, "Cancel stops the surge.");
        }

        [Fact]
        public void ManualControlAndDeviceManagerTest_MoveThePlatformFromTheKeyboard()
        {
            using var server = new HardwareServerProcess();
            // Only the motion platform, with the manual and flexible options on so their toggles
            // are shown.
            using var program = new DeviceProgram(Usage.Disabled, Usage.Required, Usage.Disabled, data =>
            {
                data.dynamicPlatform_allowManualControlOption = true;
                data.dynamicPlatform_allowFlexibleModeOption = true;
            });
            program.StepUntil(MotionVR.IsStarted, "MotionVR starts");
            var control = Object.FindObjectOfType<UIDeviceAdvancedControl>();
            Assert.True(control.control_manual.gameObject.activeInHierarchy && control.control_flexible.gameObject.activeInHierarchy);

            control.control_manual.isOn = true;
            // Vertical axis drives pitch, horizontal roll, and keypad plus heave up.
            Input.SetAxis("Vertical", 0.5f);
            Input.SetAxis("Horizontal", -0.25f);
            Input.SetKey(KeyCode.KeypadPlus, true);
            program.StepUntil(() => MotionVR.Pitch == 0.5f && MotionVR.Roll == -0.25f && MotionVR.Heave == 1, "the manual move");
            Input.SetKey(KeyCode.KeypadPlus, false);
            Input.SetKey(KeyCode.KeypadMinus, true);
            // Keypad minus drives heave to -1.
            program.StepUntil(() => MotionVR.Heave == -1, "the manual heave");
            Assert.True(control.control_manual.isOn);
            control.control_flexible.isOn = true;
            // The flexible toggle turns the flexible mode on without turning manual control off.
            program.StepUntil(() => MotionVR.IsFlexibleModeEnabled() && control.control_flexible.isOn, "the flexible mode");
            control.control_flexible.isOn = false;
            control.control_manual.isOn = false;
            // With both toggles off the flexible mode ends.
            program.StepUntil(() => !MotionVR.IsFlexibleModeEnabled(), "the flexible mode's end");
            Input.SetKey(KeyCode.KeypadMinus, false);

            // DeviceManagerTest moves the platform from the same axes; with no key held heave is
            // 0.
            new GameObject("DeviceManagerTest").AddComponent<DeviceManagerTest>();
            Input.SetAxis("Vertical", -0.75f);
            Input.SetAxis("Horizontal", 0.5f);
            program.StepUntil(() => MotionVR.Pitch == -0.75f && MotionVR.Roll == 0.5f && MotionVR.Heave == 0, "DeviceManagerTest's move");
            // Its moves leave the manual toggle off.
            Assert.False(control.control_manual.isOn);
        }

        [Fact]
        public void DeviceCanvas_FollowsTheDeviceState()
        {
            // The server is not started, so the program first shows its link-down popup.
            using var server = new HardwareServerProcess(start: false);
            // The unit system is a shared setting, put back in finally.
            string unitSystem = CommonSettings.Singleton.localization.unitSystem;
            using var program = new DeviceProgram(Usage.Required, Usage.Optionnal, Usage.Required);
            try
            {
                CommonSettings.Singleton.localization.unitSystem = "metric";
                var popups = Object.FindObjectOfType<UIDevicePopups>();
                var main = Object.FindObjectOfType<UIDevicePlatforms_MainPanelContent>();
                Assert.Equal("[Solvira] DeviceCanvas", popups.transform.parent.name);
                program.StepUntil(() => popups.popup_connection.activeSelf && popups.blocker.activeSelf, "the link-down popup");

                // Queued until the server starts: 80 kg at (100, 150) mm.
                server.Input("load 80 100 150");
                server.Start();
                program.StepUntil(() => StaticVR.IsStarted() && MotionVRPlus.IsStarted() && MotionVR.IsStarted(), "the devices start");
                program.Step(2);
                Assert.False(popups.blocker.activeSelf);
                // The plate's state reads started, and the optional platform shows its usage.
                Assert.Equal(Localization.GetTranslation("state_started"), main.state_forceplate.stateLabel.text);
                Assert.Equal(Localization.GetTranslation("device_usage_optionnal"), main.state_dynamicPlatform.stateSubLabel.text);
                Assert.True(main.block_forceplate.activeSelf && main.block_dynamicPlatform.activeSelf && main.block_surgePlatform.activeSelf && main.block_emergencyStop.activeSelf);

                var weight = Object.FindObjectOfType<UIDeviceWeight>();
                string Weight(string value, string unit) => Localization.GetTranslation("device_forceplate_weight", new Dictionary<string, object> { { "poids", value }, { "unit", unit } });
                program.StepUntil(() => weight.label.text == Weight("80.0", "kg"), "the weight in kg");
                CommonSettings.Singleton.localization.unitSystem = "imperial";
                // 80 kg × 2.20462 = 176.37, shown with one decimal as 176.4 lbs.
                program.StepUntil(() => weight.label.text == Weight("176.4", "lbs"), "the weight in lbs");
                weight.hideButton.onClick.Invoke();
                // The hide button swaps the weight for the hidden term and the eye icon for
                // "Hidden"; a second press brings both back.
                program.StepUntil(() => weight.label.text == Localization.GetTranslation(weight.term_hidden) && weight.eyeIcon.sprite.name == "Hidden", "the hidden weight");
                weight.hideButton.onClick.Invoke();
                program.StepUntil(() => weight.label.text == Weight("176.4", "lbs") && weight.eyeIcon.sprite.name == "Visible", "the weight shown again");
                var cop = Object.FindObjectOfType<UIDeviceCenterOfPressure>();
                // (100, 150) mm over the ±(200, 300) mm plate is (0.5, 0.5), placed on 0..1 as
                // (0.75, 0.75).
                Near(new Vector2(0.75f, 0.75f), cop.cursor.anchorMin);
                // The plate's 400 by 600 mm aspect; compared as a Vector2 to reuse Near.
                Near(new Vector2(400f / 600f, 0), new Vector2(cop.platformSpaceFitter.aspectRatio, 0));

                // A tare with the patient on the plate: once the patient steps down, the weight is inconsistent.
                weight.tareButton.onClick.Invoke();
                // The tare is taken with 80 kg on the plate.
                program.StepUntil(() => StaticVR.GetWeight() == 0, "the tare");
                server.Input("load 0");
                program.StepUntil(() => popups.popup_tare_issue.activeSelf && popups.blocker.activeSelf, "the tare popup");
                // With the load gone the tare leaves -80 kg, shown in the popup as -176.37 lbs
                // with two decimals.
                program.StepUntil(() => popups.popup_tare_issue_weight.text == Weight("-176.37", "lbs"), "the tare popup's weight");
                // The popup's button closes it and the blocker.
                popups.popup_tare_issue.GetComponentInChildren<Button>().onClick.Invoke();
                program.StepUntil(() => !popups.popup_tare_issue.activeSelf && !popups.blocker.activeSelf, "the tare popup's end");

                var factor = Object.FindObjectOfType<UIDeviceFactor>();
                var factors = Object.FindObjectOfType<UIDeviceFactors>();
                MotionVR.SetFactors(new[] { 0.8f, 1, 0.5f, 0.25f, 0.75f, 0.2f, 0.1f });
                // Global 0.8 on the factor slider and rear 0.5 on its own slider.
                program.StepUntil(() => factor.Slider.normalizedValue == 0.8f && factors.slider_rear.normalizedValue == 0.5f, "the factor sliders");
                // Left is the fourth value, 0.25, shown as 25.
                Assert.Equal(Localization.GetTranslation("device_factor_left", new Dictionary<string, object> { { "factor", "25" } }), factors.label_left.text);
                // The bounds' first point is 0.5 + right × 0.5, with right the fifth value, 0.75.
                Near(new Vector2(0.5f + 0.75f * 0.5f, 0.5f), factors.bounds.Points[0]);
                Assert.True(factor.Slider.interactable);
                factor.Slider.value = 0.3f;
                // The factor slider writes the global factor.
                program.StepUntil(() => MotionVR.GetFactor() == 0.3f, "the factor slider");
                var sliders = new[] { factors.slider_front, factors.slider_rear, factors.slider_left, factors.slider_right, factors.slider_top, factors.slider_bottom };
                for (int i = 0; i < sliders.Length; i++)
                {
                    // None of the six values set above is 0.6, so after the i-th slider exactly i
                    // + 1 of them must be.
                    sliders[i].value = 0.6f;
                    // The handler changes the cached factors in place: the server's own frames come later.
                    program.Step(10, realTime: true);
                    program.StepUntil(() => { var f = MotionVR.GetFactors(); return new[] { f.front, f.rear, f.left, f.right, f.top, f.bottom }.Count(v => v == 0.6f) == i + 1; }, "the slider " + sliders[i].name);
                }
                foreach (float end in new[] { 1f, 0f })
                {
                    factor.buttons[(int)end].onClick.Invoke();
                    // buttons[1] ramps every factor to 1 and buttons[0] to 0; each poll steps half
                    // a second.
                    WaitFor(() => { EngineHost.Step(0.5f); var f = MotionVR.GetFactors(); return f.global == end && f.front == end && f.bottom == end; }, "the ramp to " + end);
                }
                // A ramp stopped with its object goes on when the object is shown again; destroyed, it leaves the controls unlocked.
                factor.buttons[1].onClick.Invoke();
                // The ramp to 1 is paused by hiding its object, then resumed by showing it.
                EngineHost.Step(0.5f);
                factor.gameObject.SetActive(false);
                EngineHost.Step(0.5f);
                factor.gameObject.SetActive(true);
                WaitFor(() => { EngineHost.Step(0.5f); return MotionVR.GetFactors().bottom == 1 && factor.Slider.interactable; }, "the ramp after the pause");
                factor.buttons[0].onClick.Invoke();
                Object.Destroy(factor.gameObject);
                // The ramp to 0 is cut by destroying its object; the sliders must still be usable.
                program.Step(2);
                Assert.True(factors.slider_front.interactable);

                MotionVR.SetEmergencyStop();
                // The emergency stop raises its popup with the blocker.
                program.StepUntil(() => popups.popup_emergency.activeSelf && popups.blocker.activeSelf, "the emergency popup");
                popups.popup_emergency.GetComponentInChildren<Button>().onClick.Invoke();
                program.Step();
                Assert.True(EngineHost.QuitRequested);
                // The popup's button quits, and the platform is released on the server before the
                // end.
                WaitFor(() => server.Received("[API] MotionVR.ReleaseEmergencyStop"), "the release before quitting");
            }
            finally
            {
                CommonSettings.Singleton.localization.unitSystem = unitSystem;
            }
        }

        [Theory]
        [InlineData("TCP")]
        [InlineData("WebSocket")]
        public void ServerEasy_ClientServerStreamsConsoleAndApi(string socket)
        {
            // The ServerEasy socket type with the same name.
            SocketType type = Enum.Parse<SocketType>(socket);
            int port = HardwareServerProcess.FreePort();
            // On a machine without the settings folder yet, the server saves its address in a new one.
            string folder = Path.GetPathRoot(Environment.ProcessPath) + "Solvira/Settings";
            // The existing folder is moved aside so Open has to create a new one.
            Directory.Move(folder, folder + ".kept");
            Server server;
            try
            {
                server = Server.Open(type, "127.0.0.1", (uint)port);
                // The port appears quoted in the new settings file.
                Assert.Contains($"\"{port}\"", File.ReadAllText(folder + "/hw_server.settings"));
            }
            finally
            {
                // The new folder is removed and the kept one moved back even if Open failed.
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
                Directory.Move(folder + ".kept", folder);
            }
            var said = new List<string>();
            var all = new List<string>();
            // Records every event name the server receives.
            server.on(m =>
            {
                lock (all)
                    all.Add(m.eventName);
            });
            // Echo.Say records its arguments joined by "|" and replies with them.
            server.on("Echo.Say", m =>
            {
                lock (said)
                    said.Add(string.Join("|", m.args));
                m.Reply("echo " + string.Join("|", m.args));
            });
            Client client = Client.Open(type, "127.0.0.1", (uint)port);
            // The server starts 300 ms later on its own thread, while Connect below waits up to 5
            // s.
            new Thread(() => { Thread.Sleep(300); server.Start(); }).Start(); // the client connects once the server listens
            TextWriter stdout = Console.Out, console = new StringWriter();
            // Server threads write to the console, hence the synchronized writer.
            Console.SetOut(TextWriter.Synchronized(console));
            try
            {
                client.Connect(new CancellationTokenSource(5000).Token);
                WaitFor(() => server.GetClientCount() == 1 && client.IsOpened(), "one client");

                string reply = null;
                // Two arguments, the second with a space, come back as one reply.
                client.Get("Echo.Say", m => reply = m.args[0], CancellationToken.None, "a", "b c");
                WaitFor(() => reply == "echo a|b c", "the reply");
                lock (all)
                    Assert.Contains("Echo.Say", all);
                TimeSpan? ping = null;
                client.Ping(t => ping = t);
                WaitFor(() => ping.HasValue, "the pong");
                // Console input is split on spaces with the quoted part kept whole.
                server.InvokeEventFromInput("Echo.Say \"typed at the console\" 2");
                bool Said(string args)
                {
                    lock (said)
                        return said.Contains(args);
                }
                // Checked at once, with no wait: the handler must already have run.
                Assert.True(Said("typed at the console|2"));

                // A read that stops inside a frame: the whole frame before it is handled at once.
                string Frame(string word) => JsonConvert.SerializeObject(new MessageInfo("Echo.Say", word)) + "<EOL>";
                string data = Frame("first") + Frame("second");
                using (var raw = new RawClient(type, port))
                {
                    // All but the last 10 characters: the first frame is whole, the second lacks
                    // its end.
                    raw.Send(data.Substring(0, data.Length - 10));
                    WaitFor(() => Said("first"), "the complete frame");
                    Assert.False(Said("second"));
                    raw.Send(data.Substring(data.Length - 10));
                    // The rest completes the second frame.
                    WaitFor(() => Said("second"), "the rest of the frame");
                }
                // Text that never ends a frame: the server closes the connection past the buffer's size.
                using (var raw = new RawClient(type, port))
                {
                    // BUFFER_SIZE + 1 characters with no "<EOL>".
                    raw.Send(new string('x', SocketEventListener<MessageInfo>.BUFFER_SIZE + 1));
                    Assert.True(raw.Closed());
                }

                client.Send(new MessageInfo("Nobody.Knows", "x"), CancellationToken.None);
                // A message with no handler is written to the console as received.
                WaitFor(() => console.ToString().Contains("Received unknown message: {\"eventName\":\"Nobody.Knows\",\"args\":[\"x\"]}"), "the unknown message");
            }
            finally
            {
                Console.SetOut(stdout);
                client.Close();
                // Console restored, then client and server closed.
                Stop(server);
            }
        }

        [Fact]
        public void ServerEasy_ServerOutlivesACommandShortOfArgumentsAndAnAbortedClient()
        {
            // A WebSocket server run as a child process.
            using var server = new HardwareServerProcess("WebSocket");
            var raw = new RawClient(SocketType.WebSocket, server.Port);
            // MotionVR.Move with a single argument.
            raw.Send(JsonConvert.SerializeObject(new MessageInfo("MotionVR.Move", "0.5")) + "<EOL>");
            WaitFor(() => server.Received("[API] MotionVR.Move"), "the command");
            // The WebSocket is aborted with no closing handshake.
            raw.Abort();
            WaitFor(() => server.Received(" disconnected !"), "the aborted client's end");
            Thread.Sleep(1000); // an exception that escapes would have ended the process by now
            // A command typed at the server's console after both still runs.
            server.Input("StaticVR.GetExtendedData");
            WaitFor(() => server.Received("[API] StaticVR.GetExtendedData"), "a command after both");
        }

        [Fact]
        public void Trackers_AreFoundAttachedAndCounted()
        {
            var system = new CVRSystem();
            OpenVR.System = system;
            // An HMD at index 0 and tracker LHR-A at index 3, both connected.
            system.SetDevice(0, ETrackedDeviceClass.HMD, "HMD-1", "generic_hmd");
            system.SetDevice(3, ETrackedDeviceClass.GenericTracker, "LHR-A", "{htc}vr_tracker_vive_3_0", "product 129 rev 2.1.0 lot 2000/0/0 0");
            system.SetConnected(0, true);
            system.SetConnected(3, true);
            try
            {
                // No external devices, verbose tracker logs, and a "Foot" TrackerBehaviour under
                // the rig before devices are imported.
                using var program = new DeviceProgram(Usage.Disabled, Usage.Disabled, Usage.Disabled, data => data.tracker_verbose = true,
                    rig => new GameObject("Foot").AddComponent<TrackerBehaviour>().transform.SetParent(rig.transform, false));
                var manager = Object.FindObjectOfType<TrackerManager>();
                var events = new List<string>();
                manager.NewTrackerConnected.AddListener(go => events.Add("new " + go.name));
                manager.TrackerDisconnected.AddListener(go => events.Add("lost " + go.name));
                manager.TrackerReconnected.AddListener(go => events.Add("back " + go.name));
                var foot = Object.FindObjectOfType<TrackerBehaviour>();
                // Two frames for the manager to find the tracker.
                program.Step(2);

                Assert.Equal(1, TrackerManager.Count);
                Transform tracker = TrackerManager.GetTracker(0);
                Assert.Null(TrackerManager.GetTracker(1));
                // The foot now hangs under the tracker.
                Assert.Equal(tracker, foot.transform.parent);
                Assert.Equal("Tracker_LHR-A", tracker.root.GetComponentInChildren<SteamVR_TrackedObject>().name);
                // One event, for an object named invertedTrackerTransform.
                Assert.Equal(new[] { "new invertedTrackerTransform" }, events);
                Assert.False(TestHost.Logged("Can't find the CameraRig"));
                system.SetPose(3, new Vector3(1, 2, 3), Quaternion.identity);
                // The foot follows the tracker's pose: (1, 2, 3).
                Near(new Vector2(1, 2), foot.transform.position);
                Assert.Equal(3, foot.transform.position.z, 4);

                system.SetConnected(3, false);
                program.Step();
                Assert.Equal(0, TrackerManager.Count);
                // On disconnection the count drops, and the foot is hidden and returned to the
                // CameraRig.
                Assert.False(foot.gameObject.activeSelf);
                Assert.Equal("CameraRig", foot.transform.parent.name);

                system.SetDevice(5, ETrackedDeviceClass.GenericTracker, "LHR-A", "{htc}vr_tracker_vive_3_0", "product 129 rev 2.1.0 lot 2000/0/0 0");
                system.SetConnected(5, true);
                program.Step();
                // The same serial at index 5 is taken as the same tracker coming back, not a new
                // one.
                Assert.Equal(1, TrackerManager.Count);
                Assert.True(foot.gameObject.activeSelf);
                Assert.Equal(TrackerManager.GetTracker(0), foot.transform.parent);
                Assert.Equal(new[] { "new invertedTrackerTransform", "lost invertedTrackerTransform", "back invertedTrackerTransform" }, events);

                // Another tracker at the index the first one left: it takes the index, and the first one comes back as new.
                system.SetConnected(5, false);
                // LHR-B at index 5 after LHR-A leaves it.
                system.SetDevice(5, ETrackedDeviceClass.GenericTracker, "LHR-B", "{htc}vr_tracker_vive_3_0", "product 129 rev 2.1.0 lot 2000/0/0 0");
                system.SetConnected(5, true);
                program.Step();
                // The foot now follows LHR-B.
                Assert.Equal("Tracker_LHR-B", foot.GetComponentInParent<SteamVR_TrackedObject>().name);
                system.SetConnected(3, true);
                program.Step();
                // LHR-A back at index 3 gives two trackers.
                Assert.Equal(2, TrackerManager.Count);
            }
            finally
            {
                // Clears the CVRSystem even when an assertion failed.
                OpenVR.System = null;
            }
        }

        // ---- Helpers ----

        /// <summary>
        /// hw_server.settings is one file for the whole machine (/Solvira/Settings on Linux): test
        /// runs that start hardware servers take turns, through a lock file beside it.
        /// </summary>
        public sealed class SettingsTurn : IDisposable
        {
            /// <summary>
            /// Held open for the fixture's whole life; FileShare.None makes other holders wait.
            /// </summary>
            readonly FileStream _lock;

            public SettingsTurn()
            {
                // The settings folder on the dotnet executable's drive root, created if absent.
                string folder = Directory.CreateDirectory(Path.GetPathRoot(Environment.ProcessPath) + "Solvira/Settings").FullName;
                // Retries every 100 ms while another process holds the lock.
                for (var clock = Stopwatch.StartNew(); _lock == null; Thread.Sleep(100))
                {
                    try
                    {
                        // Opening with no sharing fails with IOException while another run holds
                        // the file.
                        _lock = new FileStream(Path.Combine(folder, "hw_server.settings.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                    }
                    catch (IOException) when (clock.Elapsed.TotalMinutes < 10)
                    {
                    }
                }
            }

            /// <summary>
            /// Releases the lock once every test of the class has run.
            /// </summary>
            public void Dispose() => _lock.Dispose();
        }

        /// <summary>
        /// Within 1e-4.
        /// </summary>
        static void Near(Vector2 expected, Vector2 actual) =>
            Assert.True((expected - actual).magnitude < 1e-4f, $"Expected {expected.x}, {expected.y}; got {actual.x}, {actual.y}.");

        /// <summary>
        /// Polls every 5 ms; the condition is checked before the time, so one last true result
        /// still passes.
        /// </summary>
        static void WaitFor(Func<bool> condition, string what)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                // After 15 s the test fails, naming what it waited for.
                Assert.True(clock.Elapsed.TotalSeconds < 15, "Timed out waiting for " + what + ".");
                Thread.Sleep(5);
            }
        }

        /// <summary>Stops an in-process ServerEasy server (it has no Stop of its own).</summary>
        static void Stop(Server server)
        {
            // Cancels the server's token, then calls Stop on its private _server listener through
            // reflection.
            server.CancelToken();
            object listener = server.GetType().GetField("_server", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server);
            listener.GetType().GetMethod("Stop", Type.EmptyTypes).Invoke(listener, null);
        }

        /// <summary>
        /// CallerFilePath gives this source file's path at build time; its folder's parent is the
        /// repository root.
        /// </summary>
        static string RepoRoot([CallerFilePath] string file = "") => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), ".."));

        /// <summary>
        /// The program behind the licence check, with devices in use: the scene's root objects, the
        /// device usages set in the project's PackageData (in memory, put back on Dispose), then
        /// what the bootstrap adds for devices. On Dispose the program quits.
        /// </summary>
        sealed class DeviceProgram : IDisposable
        {
            /// <summary>
            /// The project whose packageData is swapped for the test and put back on Dispose.
            /// </summary>
            readonly Project _project = Projects.GetProject();
            readonly PackageData _shipped;

            public DeviceProgram(Usage plate, Usage motion, Usage surge, Action<PackageData> settings = null, Action<GameObject> scene = null)
            {
                // StartScene returns the rig, handed to the scene callback.
                GameObject rig = TestHost.StartScene();
                // Static state is reset before devices are imported.
                ResetStatics();
                CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture; // as the bootstrap does first
                // Objects added here exist before ImportDevices runs.
                scene?.Invoke(rig);

                _shipped = _project.packageData;
                // A shallow copy through reflection, as MemberwiseClone is protected;
                // reference-typed members stay shared with the shipped data.
                _project.packageData = (PackageData)typeof(object).GetMethod("MemberwiseClone", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_shipped, null);
                _project.packageData.forceMesurementPlatform_usage = plate;
                _project.packageData.dynamicPlatform_usage = motion;
                _project.packageData.dynamicPlatform_surgeUsage = surge;
                settings?.Invoke(_project.packageData);
                // Runs the private ImportDevices, which adds the device objects for the usages set
                // above.
                typeof(SolviraPackage).GetMethod("ImportDevices", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            }

            public void Step(int frames = 1, bool realTime = false)
            {
                for (int i = 0; i < frames; i++)
                {
                    EngineHost.Step();
                    // Real-time frames sleep 11 ms, about the engine's pace; others sleep 2 ms.
                    Thread.Sleep(realTime ? 11 : 2);
                }
            }

            /// <summary>
            /// A frame runs only while the condition is false, so the first check comes before any
            /// frame; WaitFor caps the time at 15 s.
            /// </summary>
            public void StepUntil(Func<bool> condition, string what) => WaitFor(() =>
            {
                bool done = condition();
                if (!done)
                    EngineHost.Step();
                return done;
            }, what);

            public void Quit()
            {
                // Quits only once: Application.Quit then one frame for quit handlers to run.
                if (!EngineHost.QuitRequested)
                {
                    Application.Quit();
                    EngineHost.Step();
                }
            }

            public void Dispose()
            {
                // Quits before restoring packageData, so the program stops with the usages it ran
                // with.
                Quit();
                _project.packageData = _shipped;
            }

            /// <summary>The static state that a new process starts with and that the device classes keep for the whole run.</summary>
            static void ResetStatics()
            {
                const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Static;
                // Lets OnStarted fire again in a new program.
                typeof(ExternalDeviceManager).GetField("_startedCallbackSent", flags).SetValue(null, false);
                ExternalDeviceManager.OnStarted.RemoveAllListeners();
                foreach (string name in new[] { "OnCommunicationEtablished", "OnCommunicationLost" })
                    ((UnityEvent)typeof(ExternalDeviceCommunication).GetField(name, flags).GetValue(null)).RemoveAllListeners();
                typeof(UIDeviceFactor).GetField("_pendingAction", flags).SetValue(null, false);
                foreach (string name in new[] { "_enabledBlock_forceplate", "_enabledBlock_dynamicPlatform", "_enabledBlock_surgePlatform" })
                    typeof(UIDevicePlatforms_MainPanelContent).GetField(name, flags).SetValue(null, true);
            }
        }

        /// <summary>
        /// The hardware-server stand-in as a child process, at a free local port. It writes its
        /// address, port and process ID to hw_server.settings, where the program finds it. Built
        /// once per test run, into the tests' output folder.
        /// </summary>
        internal sealed class HardwareServerProcess : IDisposable
        {
            /// <summary>
            /// Built on first use and shared by every instance in the run; Lazy runs Build once
            /// even when threads race.
            /// </summary>
            static readonly Lazy<string> s_Dll = new Lazy<string>(Build);
            /// <summary>
            /// Every output line, read on another thread, hence the locks.
            /// </summary>
            readonly List<string> _output = new List<string>();
            readonly string _socket;
            /// <summary>
            /// Null until Start; Input queues lines until then.
            /// </summary>
            Process _process;
            /// <summary>
            /// Chosen at construction, so Start can come later at the same port.
            /// </summary>
            public readonly int Port = FreePort();

            public HardwareServerProcess(string socket = "TCP", bool start = true)
            {
                _socket = socket;
                if (start)
                    Start();
            }

            public void Start()
            {
                // Input and output are redirected to send lines and record what the server prints.
                var info = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
                foreach (string arg in new[] { s_Dll.Value, "--port", Port.ToString(), "--socket", _socket })
                    info.ArgumentList.Add(arg);
                var ready = new ManualResetEventSlim();
                _process = new Process { StartInfo = info };
                _process.OutputDataReceived += (s, e) =>
                {
                    lock (_output)
                        _output.Add(e.Data ?? "");
                    // Start waits for this line.
                    if (e.Data?.StartsWith("[HardwareServer] Ready") == true)
                        ready.Set();
                };
                _process.Start();
                _process.BeginOutputReadLine();
                // Up to 30 s for the server to be ready; then the queued lines are sent.
                Assert.True(ready.Wait(TimeSpan.FromSeconds(30)), "The hardware-server stand-in did not start.");
                foreach (string line in _pending)
                    Input(line);
            }

            /// <summary>A line typed on the stand-in's standard input (kept until it starts).</summary>
            public void Input(string line)
            {
                // Lines given before Start are kept and sent once it is ready.
                if (_process == null)
                    _pending.Add(line);
                else
                    _process.StandardInput.WriteLine(line);
            }

            readonly List<string> _pending = new List<string>();

            public bool Received(string text)
            {
                // Any recorded line containing the text.
                lock (_output)
                    return _output.Any(line => line.Contains(text));
            }

            public void Dispose()
            {
                // Kills the whole process tree and waits for it; a server never started or already
                // ended is left as is.
                if (_process != null && !_process.HasExited)
                {
                    _process.Kill(true);
                    _process.WaitForExit();
                }
            }

            public static int FreePort()
            {
                // Port 0 lets the system choose a free port, which is read back and released.
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                return port;
            }

            static string Build()
            {
                string artifacts = Path.Combine(AppContext.BaseDirectory, "hardware-server");
                var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
                // Builds the server project into a folder under the tests' output, quietly and
                // without node reuse.
                foreach (string arg in new[] { "build", Path.Combine(RepoRoot(), "stubs", "hardware-server", "HardwareServer.csproj"), "--artifacts-path", artifacts, "-nodeReuse:false", "-v:q" })
                    info.ArgumentList.Add(arg);
                using Process build = Process.Start(info);
                string output = build.StandardOutput.ReadToEnd();
                build.WaitForExit();
                // A failed build fails the test with its output.
                Assert.True(build.ExitCode == 0, "The hardware-server stand-in does not build:\n" + output);
                // The DLL's place in the artifacts layout.
                return Path.Combine(artifacts, "bin", "HardwareServer", "debug", "HardwareServer.dll");
            }
        }

        /// <summary>A bare TCP or WebSocket connection that sends text as it is given.</summary>
        sealed class RawClient : IDisposable
        {
            /// <summary>
            /// Exactly one of _tcp and _ws is set, by socket type.
            /// </summary>
            readonly TcpClient _tcp;
            readonly ClientWebSocket _ws;

            public RawClient(SocketType type, int port)
            {
                // TCP connects to the loopback port; WebSocket to the /ws path.
                if (type == SocketType.TCP)
                    (_tcp = new TcpClient()).Connect(IPAddress.Loopback, port);
                else
                    (_ws = new ClientWebSocket()).ConnectAsync(new Uri($"ws://127.0.0.1:{port}/ws"), CancellationToken.None).Wait();
            }

            public void Send(string text)
            {
                // Text is sent as UTF-8, over the TCP stream or as one text message.
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                if (_tcp != null)
                    _tcp.GetStream().Write(bytes, 0, bytes.Length);
                else
                    _ws.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None).Wait();
            }

            /// <summary>Whether the server closes the connection (within 15 s).</summary>
            public bool Closed()
            {
                var buffer = new byte[1];
                if (_tcp != null)
                {
                    _tcp.ReceiveTimeout = 15000;
                    // A read of 0 bytes means the server closed the stream; after 15 s the read
                    // throws instead.
                    return _tcp.GetStream().Read(buffer, 0, 1) == 0;
                }
                // A WebSocket close shows as a Close message.
                return _ws.ReceiveAsync(buffer, new CancellationTokenSource(15000).Token).Result.MessageType == WebSocketMessageType.Close;
            }

            /// <summary>
            /// For WebSocket only.
            /// </summary>
            public void Abort() => _ws.Abort();

            public void Dispose()
            {
                _tcp?.Close();
                // Closes whichever connection is open, the WebSocket with a normal close.
                _ws?.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).Wait();
            }
        }
    }
}
