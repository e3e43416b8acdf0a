// Stand-in for the hardware server (a separate program that drives the force plate and the motion
// platforms); it is not that program: simulated devices whose state the commands change.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Newtonsoft.Json;
using ServerEasy.API;
using Solvira.Device.External.DataStructures;
using UnityEngine;

namespace HardwareServer
{
    /// <summary>
    /// The three simulated devices, as the streams carry them. Every change holds Sync.
    /// </summary>
    public static class Devices
    {
        static readonly object Sync = new object();
        internal static readonly StaticVRExtendedData Plate = new StaticVRExtendedData { connected = true, size = new Vector2(400, 600), minimalWeight = 20 };
        internal static readonly MotionVRExtendedData Motion = new MotionVRExtendedData
        {
            connected = true, max_pitch_amplitude = 24, max_roll_amplitude = 24, max_heave_amplitude = 15,
            amplitudeFactors = new MotionVRExtendedData.AmplitudeFactors { global = 0.25f, front = 0.25f, rear = 0.25f, left = 0.25f, right = 0.25f, top = 0.25f, bottom = 0.25f }
        };
        internal static readonly MotionVRPlusExtendedData Surge = new MotionVRPlusExtendedData { connected = true, powered = true, max_surge_amplitude = 800, max_speed_amplitude = 400 };

        /// <summary>Plate: the load (kg) and its CoP (mm) set from the console; the zero set by Tare.</summary>
        internal static float Load, Zero;
        internal static Vector2 LoadCoP;
        /// <summary>MotionVR: the flexible mode's mask and use of the factors.</summary>
        internal static Vector3 Mask = Vector3.one;
        internal static bool UseFactors;
        /// <summary>MotionVR+: the surge position asked by Move (0..1).</summary>
        internal static float SurgeTarget;
        internal static double MotionStartedAt, SurgeStartedAt;

        static readonly Stopwatch _clock = Stopwatch.StartNew();
        internal static double Now => _clock.Elapsed.TotalSeconds;

        internal static void Do(Action change)
        {
            lock (Sync)
                change();
        }

        internal static string Json(object device)
        {
            lock (Sync)
                return JsonConvert.SerializeObject(device);
        }

        internal static object Get(string eventName) =>
            eventName == "StaticVR.GetExtendedData" ? Plate : eventName == "MotionVR.GetExtendedData" ? Motion : eventName == "MotionVRPlus.GetExtendedData" ? Surge : null;

        /// <summary>"load kg [copX copY [leftX leftY rightX rightY]]" (mm): foot CoPs make it a dual plate.</summary>
        internal static void SetLoad(float[] v) => Do(() =>
        {
            Load = v[0];
            LoadCoP = v.Length >= 3 ? new Vector2(v[1], v[2]) : Vector2.zero;
            Plate.additionnalData.dualFoot = v.Length >= 7;
            if (v.Length >= 7)
            {
                Plate.additionnalData.leftFoot.cop = new Vector2(v[3], v[4]) / (Plate.size / 2);
                Plate.additionnalData.rightFoot.cop = new Vector2(v[5], v[6]) / (Plate.size / 2);
            }
        });

        internal static void StartSimulation() => new Thread(() =>
        {
            for (double last = Now; ; Thread.Sleep(10))
            {
                float dt = (float)(Now - last);
                last = Now;
                Do(() => Step(dt));
            }
        }) { IsBackground = true }.Start();

        /// <summary>One step: the start-up phases, the surge's travel, the plate's readings.</summary>
        static void Step(float dt)
        {
            if (Motion.initializing && Now - MotionStartedAt > 0.3)
            {
                Motion.initializing = false;
                Motion.initialized = true;
            }
            Motion.started |= Motion.initialized && Now - MotionStartedAt > 0.6;
            if (Surge.initializing && Now - SurgeStartedAt > 0.3)
            {
                Surge.initializing = false;
                Surge.started = true;
            }
            if (Surge.started)
                Surge.surge = Mathf.MoveTowards(Surge.surge, SurgeTarget, Surge.speed * Surge.max_speed_amplitude / Surge.max_surge_amplitude * dt);

            Plate.weight = Plate.started ? Load - Zero : 0;
            Plate.hasConsistantWeight = Plate.started && Plate.weight > -0.5f;
            Plate.cop_real = Plate.started ? LoadCoP : Vector2.zero;
            Plate.cop = Plate.cop_real / (Plate.size / 2);
        }
    }

    /// <summary>Streams: the asked device's state, sent at the asked rate under the request's ID.</summary>
    [APIClass]
    public static class Stream
    {
        static readonly HashSet<string> _open = new HashSet<string>();

        public static void Start(APICommunication c, string eventName, int frequency)
        {
            object device = Devices.Get(eventName) ?? throw new ArgumentException("No stream for " + eventName);
            lock (_open)
                _open.Add(c.replyID);
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        // One reply at a time, as a WebSocket takes one send at once.
                        lock (_open)
                        {
                            if (!_open.Contains(c.replyID))
                                return;
                            c.Reply(Devices.Json(device));
                        }
                        Thread.Sleep(1000 / Math.Max(1, frequency));
                    }
                }
                catch (Exception)
                {
                    Stop(c, c.replyID); // the client is gone
                }
            }) { IsBackground = true }.Start();
        }

        public static void Stop(APICommunication c, string streamID)
        {
            lock (_open)
                _open.Remove(streamID);
        }
    }

    [APIClass]
    public static class StaticVR
    {
        public static void Start(APICommunication c) => Devices.Do(() => Devices.Plate.started = Devices.Plate.connected);
        public static void Stop(APICommunication c) => Devices.Do(() => Devices.Plate.started = false);
        public static void Tare(APICommunication c) => Devices.Do(() => Devices.Zero = Devices.Load);
        public static void GetExtendedData(APICommunication c) => c.Reply(Devices.Json(Devices.Plate));
    }

    [APIClass]
    public static class MotionVR
    {
        static MotionVRExtendedData M => Devices.Motion;

        /// <summary>connected, then initializing (0.3 s), initialized (0.3 s), started.</summary>
        public static void Start(APICommunication c) => Devices.Do(() =>
        {
            if (M.connected && !M.initializing && !M.initialized && !M.emergencyStop)
            {
                M.initializing = true;
                Devices.MotionStartedAt = Devices.Now;
            }
        });

        public static void Stop(APICommunication c) => Devices.Do(() =>
        {
            M.started = M.initialized = M.initializing = false;
            Set(0, 0, 0);
        });

        /// <summary>Clamped to -1..1 unless raw; in flexible mode, scaled by the mask and, if used, the factors.</summary>
        public static void Move(APICommunication c, float pitch, float roll, float heave, bool clamp = true) => Devices.Do(() =>
        {
            if (!M.started || M.emergencyStop)
                return;
            Vector3 v = new Vector3(pitch, roll, heave);
            if (clamp)
                v = Vector3.Max(-Vector3.one, Vector3.Min(Vector3.one, v));
            if (M.isFlexibleMode)
                v = Vector3.Scale(v, Devices.Mask);
            var f = M.amplitudeFactors;
            if (M.isFlexibleMode && Devices.UseFactors)
                v = Vector3.Scale(v, new Vector3(v.x > 0 ? f.front : f.rear, v.y > 0 ? f.right : f.left, v.z > 0 ? f.top : f.bottom) * f.global);
            Set(v.x, v.y, v.z);
        });

        public static void FlexibleMode(APICommunication c, bool enabled, bool useFactors = true) => Devices.Do(() =>
        {
            M.isFlexibleMode = enabled;
            Devices.UseFactors = enabled && useFactors;
        });

        public static void SetFlexibleModeMask(APICommunication c, float pitch, float roll, float heave) =>
            Devices.Do(() => Devices.Mask = new Vector3(Mathf.Clamp01(pitch), Mathf.Clamp01(roll), Mathf.Clamp01(heave)));

        public static void SetFactor(APICommunication c, float factor) => Devices.Do(() => M.amplitudeFactors.global = factor);

        public static void SetFactors(APICommunication c, float global, float front, float rear, float left, float right, float top, float bottom) =>
            Devices.Do(() => M.amplitudeFactors = new MotionVRExtendedData.AmplitudeFactors { global = global, front = front, rear = rear, left = left, right = right, top = top, bottom = bottom });

        /// <summary>The stop lowers the platform (or raises it: _Top) and locks Move until released.</summary>
        public static void EmergencyStop(APICommunication c) => Emergency(-1);
        public static void EmergencyStop_Bottom(APICommunication c) => Emergency(-1);
        public static void EmergencyStop_Top(APICommunication c) => Emergency(1);
        public static void ReleaseEmergencyStop(APICommunication c) => Devices.Do(() => M.emergencyStop = false);
        public static void GetExtendedData(APICommunication c) => c.Reply(Devices.Json(M));

        static void Emergency(float heave) => Devices.Do(() =>
        {
            M.emergencyStop = true;
            Set(0, 0, heave);
        });

        static void Set(float pitch, float roll, float heave) => M.logicalModifiers = new MotionVRData.LogicalModifiers { pitch = pitch, roll = roll, heave = heave };
    }

    [APIClass]
    public static class MotionVRPlus
    {
        static MotionVRPlusExtendedData S => Devices.Surge;

        /// <summary>powered and connected, then initializing (0.3 s), started.</summary>
        public static void Start(APICommunication c) => Devices.Do(() =>
        {
            if (S.powered && S.connected && !S.initializing && !S.started)
            {
                S.initializing = true;
                Devices.SurgeStartedAt = Devices.Now;
            }
        });

        public static void Stop(APICommunication c) => Devices.Do(() =>
        {
            S.started = false;
            Devices.SurgeTarget = S.surge;
        });

        /// <summary>Travels to the surge position (0..1) at the speed (share of the top speed).</summary>
        public static void Move(APICommunication c, float surge, float speed) => Devices.Do(() =>
        {
            if (S.started)
            {
                Devices.SurgeTarget = Mathf.Clamp01(surge);
                S.speed = Mathf.Clamp01(speed);
            }
        });

        public static void Cancel(APICommunication c) => Devices.Do(() => Devices.SurgeTarget = S.surge);
        public static void GetExtendedData(APICommunication c) => c.Reply(Devices.Json(S));
    }
}
