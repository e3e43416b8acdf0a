/*
 * Drives the ball exercise scene frame by frame and checks what a session does: parameters
 * reaching the scene, start and pause, ball spawning and scoring, grabbing with a controller, zone
 * editing, launcher and sport settings, calibration, and the results sent on quit. Most tests go
 * through Session, which starts the scene, runs one frame, writes the zone JSON and other
 * parameters into GPv3 and fires Communication.OnInitialization before twelve more frames. The two
 * patient-manager tests let WithPatientManager deliver the parameters over the link instead. Tests
 * needing controllers or trackers install a CVRSystem in OpenVR.System, which Dispose clears, and
 * UI is driven by pointer events sent through ExecuteEvents.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using Solvira;
using Solvira.Device.Tracker;
using Solvira.PatientManager;
using Solvira.Tools;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Valve.VR;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    /// <summary>
    /// The ball exercise (issue C), one test per job, behind the licence check: the example's
    /// scene, the session's parameters given as the patient-manager link gives them, then frames.
    /// </summary>
    public class BallExerciseTests : IDisposable
    {
        /// <summary>A small left-hand zone: its balls fly to about Target.</summary>
        const string LeftHandZone = "{\"Id\":0,\"Height\":0.04,\"Width\":0.04,\"CenterX\":-0.3,\"CenterY\":1.2,\"Limb\":0}";
        /// <summary>
        /// A one-metre-wide, half-metre-high zone of limb 3 near the floor; beside LeftHandZone it
        /// checks that zones of two different limbs reach both the variables and the preview areas.
        /// </summary>
        const string RightFootZone = "{\"Id\":1,\"Height\":0.5,\"Width\":1,\"CenterX\":0.27,\"CenterY\":0.25,\"Limb\":3}";
        /// <summary>
        /// The left-hand zone's centre at the 0.5 m depth that ball targets have (see the z check
        /// in the spawn test); limb models and the controller are put here so that left-hand balls
        /// meet them.
        /// </summary>
        static readonly Vector3 Target = new Vector3(-0.3f, 1.2f, 0.5f);

        /// <summary>
        /// xUnit disposes the class instance after each test, so clearing OpenVR.System here keeps
        /// a CVRSystem installed by one test from being seen by the next.
        /// </summary>
        public void Dispose()
        {
            OpenVR.System = null;
        }

        [Fact]
        public void Parameters_FromThePatientManager_ReachTheSession()
        {
            TestHost.StartScene();
            // One frame runs before the link opens, as Session also does before writing
            // parameters.
            EngineHost.Step();
            WithPatientManager("{\"SESSION_DURATION\":90,\"spawn_rate\":2,\"launch_distance\":12,\"launch_sideways_angle\":20,\"circle_zone_params\":[" + LeftHandZone + "," + RightFootZone + "]}", store =>
            {
                // Two frames for the received parameters to reach the variables, the preview areas
                // and the launcher.
                TestHost.Steps(2);
                Assert.Equal(new[] { 0, 3 }, PersistentSingleton<Variables>.Instance.CircleZones.Select(zone => zone.Limb));
                Assert.Equal(new[] { 0, 3 }, Object.FindObjectsOfType<PreviewArea>().Select(area => area.CircleZone.Limb).OrderBy(limb => limb));
                // SESSION_DURATION is in seconds: 90 shows as one minute thirty.
                Assert.Equal("1:30 s", Text("Time"));
                // The launcher stands launch_distance from the origin, turned
                // launch_sideways_angle from straight ahead: with 12 m and 20° it sits at 70° from
                // the x axis, about (4.10, 0, 11.28).
                Near(new Vector3(12 * Mathf.Cos(70 * Mathf.Deg2Rad), 0, 12 * Mathf.Sin(70 * Mathf.Deg2Rad)), GameObject.Find("LauncherPivot").transform.position);
            });
        }

        [Fact]
        public void Space_StartsAndPauses_AndTheTimerEndsTheSession()
        {
            // A two-second session with no zones, so no balls play a part in the timer check.
            Session("[]", () => GPv3.SetParameter("SESSION_DURATION", 2));
            var state = PersistentSingleton<GameState>.Instance;
            // The session waits paused until Space is pressed.
            Assert.True(state.IsPaused());
            TestHost.Press(KeyCode.Space);
            Assert.True(state.IsStarted() && !state.IsPaused());
            TestHost.Steps(45);
            TestHost.Press(KeyCode.Space);
            Assert.True(state.IsPaused());
            // Three hundred paused frames leave the timer where the 45 running frames put it,
            // still showing one second.
            TestHost.Steps(300);
            Assert.Equal("0:01 s", Text("Time"));

            TestHost.Press(KeyCode.Space);
            // After resuming, frames are counted until the engine is asked to quit; the 125 to 135
            // window ties the end to the time left over, with the paused frames adding nothing.
            int frames = 0;
            while (!EngineHost.QuitRequested && frames++ < 300) EngineHost.Step();
            Assert.InRange(frames, 125, 135);
        }

        [Fact]
        public void Balls_SpawnAtTheRate_TowardsTheirZones_AlongTheirCurve_AndBombsAtThePercentage()
        {
            // Zones of two limbs and a spawn rate of 2; bomb_percent keeps its default, and the
            // first balls must all be plain balls.
            Session("[" + LeftHandZone + "," + RightFootZone + "]", () => GPv3.SetParameter("spawn_rate", 2f));
            // A high trajectory_height bends the flight far enough from the straight line for the
            // curve check at the end.
            GPv3.SetParameter("trajectory_height", 50f);
            Vector3 launcher = GameObject.Find("Launcher").transform.position;
            TestHost.Press(KeyCode.Space);
            var paths = new Dictionary<Ball, List<Vector3>>();
            // Each of the 106 frames records every live ball's position first; the step runs
            // afterwards, in the loop's increment.
            for (int frame = 0; frame < 106; frame++, EngineHost.Step())
            {
                // A ball seen for the first time gets a new list and later frames append to it, so
                // each path is in frame order.
                foreach (var ball in Object.FindObjectsOfType<Ball>()) (paths.TryGetValue(ball, out var path) ? path : paths[ball] = new List<Vector3>()).Add(ball.transform.position);
            }

            // Three balls, no more, appear within these 106 frames at this rate.
            Assert.Equal(3, paths.Count);
            foreach (var (ball, path) in paths)
            {
                Assert.IsNotType<Bomb>(ball);
                CircleZone zone = ball.Zone;
                Vector3 target = ball.TargetPosition;
                Assert.Equal(zone.Limb, (int)ball.Limb);
                // The target must lie inside the ellipse filling the zone: each offset is divided
                // by the half-size (Width/2, Height/2) so the squared sum is at most 1; for
                // LeftHandZone x stays within -0.32..-0.28 and y within 1.18..1.22.
                Assert.InRange(Mathf.Pow((target.x - zone.CenterX) / zone.Width * 2, 2) + Mathf.Pow((target.y - zone.CenterY) / zone.Height * 2, 2), 0, 1);
                Assert.Equal(0.5f, target.z, 4);
                // Every ball starts within 0.3 m of the launcher.
                Assert.True(Vector3.Distance(path[0], launcher) < 0.3f);
            }
            var (first, firstPath) = paths.First();
            // The first ball's path comes within 0.1 m of its target.
            Assert.True(firstPath.Min(p => Vector3.Distance(p, first.TargetPosition)) < 0.1f);
            // Distance from each path point to the straight launcher-to-target line, as the cross
            // product's length over the line's length; a maximum over 0.3 m shows that the ball
            // flew on a curve.
            Assert.True(firstPath.Max(p => Vector3.Cross(first.TargetPosition - launcher, p - launcher).magnitude / Vector3.Distance(first.TargetPosition, launcher)) > 0.3f);

            // With bomb_percent at 100 each new spawn is a bomb, so one must turn up.
            GPv3.SetParameter("bomb_percent", 100f);
            Assert.True(TestHost.StepUntil(() => Object.FindObjectOfType<Bomb>() != null));
        }

        [Fact]
        public void APassedBall_DestroysItsTrajectorysMeshAndMaterial()
        {
            // A slow rate keeps a single ball in play, and visual_aid makes the scene draw its
            // flight as a "Trajectory" object.
            Session("[" + LeftHandZone + "]", () => { GPv3.SetParameter("spawn_rate", 0.1f); GPv3.SetParameter("visual_aid", true); });
            TestHost.Press(KeyCode.Space);
            TestHost.Steps(2);
            var tube = GameObject.Find("Trajectory");
            // Mesh and material are taken while the ball still flies, to be checked after it has
            // gone.
            var (mesh, material) = (tube.GetComponent<MeshFilter>().sharedMesh, tube.GetComponent<MeshRenderer>().sharedMaterial);
            Assert.True(TestHost.StepUntil(() => Object.FindObjectOfType<Ball>() == null));
            // One more frame, as destroyed objects are removed only at the end of a frame.
            TestHost.Steps(1);
            // Unity's == reports a destroyed object as null, so this checks that both were
            // destroyed, not merely dropped.
            Assert.True(mesh == null && material == null);
        }

        [Fact]
        public void LimbCollider_ScoresItsOwnBalls_PassingBallsAndHitBombsAreMisses()
        {
            Session("[" + LeftHandZone + "]", () => GPv3.SetParameter("spawn_rate", 0.5f));
            // The left-hand model at Target is where the left-hand zone's balls arrive.
            var hand = LimbModel("LeftHand", Target);
            TestHost.Press(KeyCode.Space);
            Assert.True(TestHost.StepUntil(() => Text("Total") == "1"));
            // The score text shows hits over all balls, here one out of one.
            Assert.Equal(("1", "1/1"), (Text("LeftHandHits"), Object.FindObjectOfType<TextMeshProUGUI>().text));
            // The score screen flashes towards the hit's colour.
            TestHost.Steps(5);
            // The score screen's second material, whose colour must lean to green after a hit.
            var flash = GameObject.Find("ScoreScreen").GetComponent<Renderer>().materials[1].color;
            Assert.True(flash.g > flash.r && flash.g > flash.b, flash.ToString());

            Object.Destroy(hand);
            // A right-hand model at the same place meets the left-hand ball: it raises the total
            // but not the hits, giving 1/2.
            hand = LimbModel("RightHand", Target);
            Assert.True(TestHost.StepUntil(() => Text("Total") == "2"));
            Assert.Equal("1/2", Object.FindObjectOfType<TextMeshProUGUI>().text);

            Object.Destroy(hand);
            LimbModel("LeftHand", Target);
            // The left hand is back but each ball is now a bomb: touching it raises the total
            // without a hit, so the score becomes 1/3 while both hands' hit counts stay as they
            // were.
            GPv3.SetParameter("bomb_percent", 100f);
            Assert.True(TestHost.StepUntil(() => Text("Total") == "3"));
            Assert.Equal(("1", "0", "1/3"), (Text("LeftHandHits"), Text("RightHandHits"), Object.FindObjectOfType<TextMeshProUGUI>().text));

            // The operator's Quit button ends the game.
            Send(GameObject.Find("Quit"), Vector2.zero, ExecuteEvents.pointerClickHandler);
            // The click must make the engine request a quit within the step limit.
            Assert.True(TestHost.StepUntil(() => EngineHost.QuitRequested));
        }

        [Fact]
        public void Controller_CatchesABallWhenItGrips_AndThrowsItOnRelease()
        {
            // A CVRSystem whose devices the test sets, installed before the scene starts so the
            // scene finds it.
            var system = new CVRSystem();
            OpenVR.System = system;
            // Device 1 is a left-hand controller held at Target.
            Device(system, 1, ETrackedDeviceClass.Controller, ETrackedControllerRole.LeftHand, Target);
            Session("[" + LeftHandZone + "]", () => GPv3.SetParameter("spawn_rate", 0.1f));
            var hand = GameObject.Find("Controller (left)").GetComponent<ControllerCollisionHandler>();
            // The calibration half a second after the start puts the left hand model on it.
            Assert.True(TestHost.StepUntil(() => hand.VisualElement != null));
            try
            {
                TestHost.Press(KeyCode.Space);
                Ball ball = null;
                // Waits for a ball whose depth is within 1.5 m of Target, close enough for the
                // grip to catch it.
                Assert.True(TestHost.StepUntil(() => (ball = Object.FindObjectOfType<Ball>()) != null && ball.transform.position.z < Target.z + 1.5f));
                hand.gripAction.SetState(SteamVR_Input_Sources.LeftHand, true);
                // A caught ball becomes a child of the controller and counts as a left-hand hit.
                Assert.True(TestHost.StepUntil(() => ball.transform.parent == hand.transform));
                Assert.Equal("1", Text("LeftHandHits"));

                // Ten frames move the controller 2 cm up and 5 cm forward each, so the release
                // comes with forward motion.
                for (int i = 1; i <= 10; i++, EngineHost.Step()) system.SetPose(1, Target + new Vector3(0, 0.02f * i, 0.05f * i), Quaternion.identity);
                hand.gripAction.SetState(SteamVR_Input_Sources.LeftHand, false);
                TestHost.Steps(2);
                var body = ball.GetComponent<Rigidbody>();
                // On release the ball is unparented, falls under gravity and carries the hand's
                // motion at over 1 m/s along z.
                Assert.True(ball.transform.parent == null && body.useGravity && body.velocity.z > 1f, body.velocity.ToString());
                float z = ball.transform.position.z;
                TestHost.Steps(10);
                // Ten frames later it is more than 0.2 m further along z.
                Assert.True(ball.transform.position.z > z + 0.2f);

                // A ball held until it fades out is gone: the next release throws no destroyed ball.
                system.SetPose(1, Target, Quaternion.identity);
                Ball held = null;
                // A new ball, not the thrown one, near Target again, within 15 s.
                Assert.True(TestHost.StepUntil(() => (held = Object.FindObjectOfType<Ball>()) != null && held != ball && held.transform.position.z < Target.z + 1.5f, 15));
                hand.gripAction.SetState(SteamVR_Input_Sources.LeftHand, true);
                // The grip is held until the ball destroys itself; held then reads as null through
                // Unity's ==.
                Assert.True(TestHost.StepUntil(() => held == null));
                hand.gripAction.SetState(SteamVR_Input_Sources.LeftHand, false);
                TestHost.Steps(2);
                // The managed object can still be read after destruction: the release that came
                // later did not mark it as released.
                Assert.False(held.ReleasedFromGrip);
            }
            finally
            {
                // Lets go of the grip even when an assertion failed, so the action is not left
                // pressed.
                hand.gripAction.SetState(SteamVR_Input_Sources.LeftHand, false);
            }
        }

        [Fact]
        public void ZoneEditor_AddsDragsResizesAndDeletesZones_IntoTheParameters()
        {
            Session("[]");
            // AddLeftHand adds one zone with the preview's base left-hand width and centre.
            Send(GameObject.Find("AddLeftHand"), Vector2.zero, ExecuteEvents.pointerClickHandler);
            TestHost.Steps(2);
            CircleZone added = Assert.Single(ZoneParameters());
            Assert.Equal((0, PreviewArea.BaseLeftHandZone.Width, PreviewArea.BaseLeftHandZone.CenterX), (added.Limb, added.Width, added.CenterX));

            // The editor is 600 pixels high for 2.52 m.
            const float metresPerPixel = 2.52f / 600;
            var area = Object.FindObjectOfType<PreviewArea>();
            Vector2 center = area.transform.position;
            // A drag of (60, 30) pixels moves the centre by 60 × 2.52 / 600 = 0.252 m in x and
            // 0.126 m in y.
            Drag(area.gameObject, center, center + new Vector2(60, 30));
            CircleZone moved = Assert.Single(ZoneParameters());
            Assert.Equal(added.CenterX + 60 * metresPerPixel, moved.CenterX, 3);
            Assert.Equal(added.CenterY + 30 * metresPerPixel, moved.CenterY, 3);

            // The pointer enters the zone before its Right handle is dragged, as a real pointer
            // would.
            Send(area.gameObject, center, ExecuteEvents.pointerEnterHandler);
            var right = area.transform.Find("Right").gameObject;
            // Dragging the Right handle 40 pixels widens the zone by 0.168 m and leaves the
            // height.
            Drag(right, right.transform.position, (Vector2)right.transform.position + new Vector2(40, 0));
            CircleZone resized = Assert.Single(ZoneParameters());
            Assert.Equal(moved.Width + 40 * metresPerPixel, resized.Width, 3);
            Assert.Equal(moved.Height, resized.Height, 3);

            // Delete empties the parameter at once; the preview object is gone only after a frame.
            Send(area.transform.Find("Delete").gameObject, Vector2.zero, ExecuteEvents.pointerClickHandler);
            Assert.Empty(ZoneParameters());
            TestHost.Steps(1);
            Assert.Null(Object.FindObjectOfType<PreviewArea>());
        }

        [Fact]
        public void LauncherSliders_MoveTheLauncherWithItsSound()
        {
            Session("[]");
            var pivot = GameObject.Find("LauncherPivot").transform;
            var sound = Object.FindObjectOfType<SoundManager>().GetComponent<AudioSource>();
            // Before any change the launcher stands 10 m straight ahead.
            Near(new Vector3(0, 0, 10), pivot.position);

            // Setting the slider's value raises its change event, which writes launch_distance and
            // starts the sound.
            GameObject.Find("LaunchDistance").GetComponent<Slider>().value = 15;
            Assert.Equal(15, GPv3.GetParameter<int>("launch_distance"));
            Assert.True(sound.isPlaying);
            TestHost.Steps(10);
            // After ten frames the launcher is on its way, neither at 10 nor at 15 m.
            Assert.InRange(pivot.position.z, 10.5f, 14.5f);
            // The sound stops when the launcher arrives.
            Assert.True(TestHost.StepUntil(() => !sound.isPlaying));
            Near(new Vector3(0, 0, 15), pivot.position);

            GameObject.Find("LaunchSidewaysAngle").GetComponent<Slider>().value = 30;
            Assert.True(sound.isPlaying);
            Assert.True(TestHost.StepUntil(() => !sound.isPlaying));
            // At 30° sideways and 15 m: x = 15 sin 30° = 7.5 and z = 15 sin 60° ≈ 12.99.
            Near(new Vector3(7.5f, 0, 15 * Mathf.Sin(60 * Mathf.Deg2Rad)), pivot.position);
            // The launcher turns to face the origin.
            Near(-pivot.position.normalized, pivot.forward);
        }

        [Fact]
        public void SportChange_ChangesTheEnvironmentAndTheBalls()
        {
            // English labels for the dropdown's option check.
            Solvira.PatientManager.Settings.CommonSettings.Singleton.localization.language = "en";
            Session("[" + LeftHandZone + "]");
            var dropdown = GameObject.Find("SportDropdown").GetComponent<TMP_Dropdown>();
            Assert.Equal(new[] { "Football", "Handball", "Basketball", "Baseball", "American football", "Biking", "Fencing", "Cricket", "Table tennis", "Foot volleyball", "Beach volley", "Volleyball" }, dropdown.options.Select(option => option.text));
            // The dropdown is set with the Sport value used as its index.
            dropdown.value = (int)Sport.Handball;
            TestHost.Steps(1);
            // Clicking ValidateSport applies the chosen sport.
            Send(GameObject.Find("ValidateSport"), Vector2.zero, ExecuteEvents.pointerClickHandler);
            TestHost.Steps(2);

            Assert.Equal((int)Sport.Handball, GPv3.GetParameter<int>("sport"));
            var terrains = Object.FindObjectOfType<EnvironmentSelector>().transform;
            // Only the chosen sport's environment is active.
            Assert.True(terrains.Find("Handball").gameObject.activeSelf && !terrains.Find("Football").gameObject.activeSelf);
            // The score text moves to the sport's ScoreAnchor plus the GameManager's offset.
            Near(terrains.Find("Handball/ScoreAnchor").position + Object.FindObjectOfType<GameManager>().scoreTextOffset, Object.FindObjectOfType<TextMeshProUGUI>().transform.position);

            TestHost.Press(KeyCode.Space);
            Ball ball = null;
            Assert.True(TestHost.StepUntil(() => (ball = Object.FindObjectOfType<Ball>()) != null));
            // Balls of the new sport take its material from Resources.
            Assert.Same(Resources.Load<Material>("Materials/Handball/Ball"), ball.GetComponent<MeshRenderer>().sharedMaterial);
        }

        [Fact]
        public void Calibrate_RecentersAndPutsTheLimbModelsOnTheControllersAndTrackers()
        {
            var system = new CVRSystem();
            OpenVR.System = system;
            Session("[]");
            // 45 frames pass before the tracker manager is added and the devices placed.
            TestHost.Steps(45);
            Object.Instantiate(SolviraPackageResources.Instance.template_TrackerManager);
            var head = Camera.main.transform;
            head.localPosition = new Vector3(0.4f, 1.6f, 0.2f);
            // The head is off centre and turned 30°, giving calibration something to undo.
            head.localRotation = Quaternion.Euler(0, 30, 0);
            // Around the player, who faces 30° right; the controller of the left role is in the right hand.
            Vector3 At(float right, float up) => new Vector3(0.4f, up, 0.2f) + Quaternion.Euler(0, 30, 0) * new Vector3(right, 0, 0.3f);
            // The left-role controller is on the player's right and the right-role one on the
            // left, so the checks below show limbs assigned by side, not by role.
            Device(system, 1, ETrackedDeviceClass.Controller, ETrackedControllerRole.LeftHand, At(0.25f, 1f));
            Device(system, 2, ETrackedDeviceClass.Controller, ETrackedControllerRole.RightHand, At(-0.25f, 1f));
            // Two trackers 10 cm above the floor, one on each side.
            Device(system, 3, ETrackedDeviceClass.GenericTracker, ETrackedControllerRole.Invalid, At(-0.15f, 0.1f));
            Device(system, 4, ETrackedDeviceClass.GenericTracker, ETrackedControllerRole.Invalid, At(0.15f, 0.1f));
            TestHost.Steps(2);

            Send(GameObject.Find("Calibrate"), Vector2.zero, ExecuteEvents.pointerClickHandler);
            TestHost.Steps(2);

            // Calibration brings the head to the origin in x and z and turns it to face +z.
            Near(new Vector3(0, head.position.y, 0), head.position);
            Near(Vector3.forward, head.forward);
            foreach (var (name, limb) in new[] { ("Controller (left)", Limb.RightHand), ("Controller (right)", Limb.LeftHand) })
            {
                var controller = GameObject.Find(name).GetComponent<ControllerCollisionHandler>();
                Assert.Equal(limb, controller.limb);
                // The hand model hangs under its controller, with its collider off.
                Assert.Equal(controller.transform, controller.VisualElement.transform.parent);
                Assert.False(controller.VisualElement.GetComponent<Collider>().enabled);
            }
            // Feet sorted by x: the one with the smaller x must be the left foot.
            var feet = Enumerable.Range(0, TrackerManager.Count).Select(i => TrackerManager.GetTracker((uint)i).GetComponentInChildren<LimbCollisionHandler>()).OrderBy(foot => foot.transform.position.x);
            Assert.Equal(new[] { Limb.LeftFoot, Limb.RightFoot }, feet.Select(foot => foot.limb));
            // Both foot models end at 0.07 m height, not at the trackers' 0.1 m.
            Assert.All(feet, foot => Assert.Equal(0.07f, foot.transform.position.y, 3));
        }

        [Fact]
        public void Quit_SendsTheSessionsResultsToThePatientManager()
        {
            TestHost.StartScene();
            EngineHost.Step();
            WithPatientManager("{\"SESSION_DURATION\":5,\"spawn_rate\":0.34,\"circle_zone_params\":[" + LeftHandZone + "]}", store =>
            {
                TestHost.Steps(12);
                var hand = LimbModel("LeftHand", Target);
                TestHost.Press(KeyCode.Space);
                Assert.True(TestHost.StepUntil(() => Text("Total") == "1"));
                // Without the hand the later balls are missed.
                Object.Destroy(hand);
                // The five-second session ends on its own.
                Assert.True(TestHost.StepUntil(() => EngineHost.QuitRequested, 15));

                JObject results = null;
                // The store file is polled for up to 5 s; a JsonException means it was read half
                // written, so the loop reads again.
                SpinWait.SpinUntil(() =>
                {
                    try { results = (JObject)JObject.Parse(File.ReadAllText(store))["results"]; }
                    catch (Newtonsoft.Json.JsonException) { } // being written
                    return results?.Count > 0;
                }, 5000);
                // One left-hand hit and one miss over the five seconds give a total success rate
                // of 50 %.
                Assert.Equal((1, 1, 0, 0, 5, 50f), ((int)results["left_hand_hits"], (int)results["left_hand_misses"], (int)results["right_hand_hits"], (int)results["combined_hands_hits"], (int)results["time_elapsed"], (float)results["total_success_rate"]));
                var zone = Assert.Single(CircleZone.FromJsonArray(results["circle_zone_data"].ToString()));
                Assert.Equal((0, 1, 1), (zone.Limb, zone.HitBalls, zone.MissedBalls));
            });
        }

        // ---- Helpers ----

        /// <summary>The scene after its first frame, given the session's parameters as the link gives them.</summary>
        void Session(string zones, Action parameters = null)
        {
            TestHost.StartScene();
            // One frame lets the scene's objects start before the parameters are written.
            EngineHost.Step();
            // Zones go in as a parsed JSON token, as the link delivers them.
            GPv3.SetParameter<object>("circle_zone_params", JToken.Parse(zones));
            parameters?.Invoke();
            // Raises the event that follows initialization, so the scene reads the parameters set
            // above.
            Communication.OnInitialization.Invoke();
            // Twelve frames for the scene to apply them.
            TestHost.Steps(12);
        }

        /// <summary>
        /// Links to the patient-manager stand-in with the session; gives the test its store file.
        /// </summary>
        static void WithPatientManager(string session, Action<string> test)
        {
            PatientManagerLink.With(session, pm =>
            {
                // The link must be established within 10 s before the test body runs.
                Assert.True(TestHost.StepUntil(() => Communication.CommunicationEtablished, 10));
                // The test gets the path of store.json in the patient manager's folder, where the
                // quit test reads the results.
                test(Path.Combine(pm.Folder, "store.json"));
            });
        }

        /// <summary>A limb model of the exercise, placed in the scene.</summary>
        static GameObject LimbModel(string name, Vector3 position) => Object.Instantiate(Resources.Load<GameObject>("Prefabs/Limbs/" + name), position, Quaternion.identity);

        static void Device(CVRSystem system, uint index, ETrackedDeviceClass type, ETrackedControllerRole role, Vector3 position)
        {
            // Serial "LHR-" plus the index, a model string chosen by device class, and the role.
            system.SetDevice(index, type, "LHR-" + index, type == ETrackedDeviceClass.Controller ? "vr_controller_vive_1_5" : "{htc}vr_tracker_vive_3_0", null, role);
            system.SetConnected(index, true);
            system.SetPose(index, position, Quaternion.identity);
        }

        /// <summary>
        /// Reads circle_zone_params back through its JSON text, so each check sees what the editor
        /// last wrote.
        /// </summary>
        static List<CircleZone> ZoneParameters() => CircleZone.FromJsonArray(GPv3.GetParameter<object>("circle_zone_params").ToString());

        /// <summary>
        /// The named object's UI Text; a missing object throws NullReferenceException.
        /// </summary>
        static string Text(string name) => GameObject.Find(name).GetComponent<Text>().text;

        static void Send<T>(GameObject target, Vector2 position, ExecuteEvents.EventFunction<T> function) where T : IEventSystemHandler
        {
            // ExecuteHierarchy runs the handler on the first object from target upwards that has
            // one, with a left-button event at position.
            ExecuteEvents.ExecuteHierarchy(target, new PointerEventData(EventSystem.current) { position = position, button = PointerEventData.InputButton.Left }, function);
        }

        /// <summary>A drag as the event system sends it: press and release on the object, drag events to its zone.</summary>
        static void Drag(GameObject pressed, Vector2 from, Vector2 to)
        {
            // Press and release go to the grabbed object, the drag events to its PreviewArea, with
            // the release before the end of the drag.
            var area = pressed.GetComponentInParent<PreviewArea>().gameObject;
            Send(pressed, from, ExecuteEvents.pointerDownHandler);
            Send(area, from, ExecuteEvents.beginDragHandler);
            Send(area, to, ExecuteEvents.dragHandler);
            Send(pressed, to, ExecuteEvents.pointerUpHandler);
            Send(area, to, ExecuteEvents.endDragHandler);
        }

        /// <summary>
        /// Within 1 cm.
        /// </summary>
        static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 0.01f, $"Expected {expected}, got {actual}.");
    }
}
