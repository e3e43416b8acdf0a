/*
 * Searches the computer's serial ports for the two plates. On entry it closes earlier probes,
 * restarts a 15 s timer and warns when fewer than two candidate ports exist. Each Process call
 * moves to Closure on shutdown, or stops after the timer when the manager's usage is optional, or
 * moves to Running once both plates hold open ports. Otherwise it starts a KFORCEResearch probe on
 * each candidate port not already probed. Probe callbacks close ports that do not answer as a
 * plate and hand found ports to the device as its left or right plate.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;
using System.Threading;
using System.Diagnostics;
using System;
using UnityEngine;
using System.Runtime.InteropServices;

using Solvira.Device.Platform.Internal.StaticVR.Utility;
using Solvira.Utility.StateMachine;
using Solvira.PatientManager.Settings;

namespace Solvira.Device.Platform.Internal.StaticVR
{
    /// <summary>
    /// This state is the searching state. Its main role is to resolve the COM port of each platform
    /// In order to do this, it go through all possible ports.
    /// </summary>
    public class StaticVRState_Research : StaticVRState
    {
        /// <summary>
        /// Search timeout in seconds. Enter resets it to 15, so a subclass value takes effect only
        /// when set after base.Enter, as StaticVRState_ConnectionLost does with 60.
        /// </summary>
        protected float duration = 15f;
        /// <summary>
        /// Port names ending in these strings are never probed, and the suffix match also excludes
        /// names such as COM18.
        /// </summary>
        protected string[] blackList = new string[] { "COM8", "COM9" }; 
        protected Stopwatch timer;

        public override void Enter()
        {
            SolviraPackageDebug.Log("Enter State_Research", "", StaticVR_Manager.Verbose, new string[] { "StaticVR" });
            // Probes left from an earlier search are closed, so each entry starts without open
            // probes.
            KFORCEResearch.CloseAll();
            duration = 15f;
            timer = new Stopwatch();
            timer.Start();
            base.Enter();
            string[] portNames = GetPossiblePortNames(blackList);
            // If the number of port is not sufficant
            if (portNames.Length < 2)
            {
                SolviraPackageDebug.LogWarning($"Can't find enought device connected to the computer ({portNames.Length}/2)", $"Waiting for connection...", StaticVR_Manager.Verbose, new string[] { "StaticVR" });
            }
        }

        public override Solvira.Utility.StateMachine.State Process()
        {
            if (StaticVR_Manager.IsShutdownInProgress())
                return new StaticVRState_Closure();


            // With any other usage this state has no timeout; it keeps searching until shutdown or
            // until both plates are found.
            if (PersistentSingleton<StaticVR_Manager>.Instance.usage == Usage.Optionnal)
            {
                if (timer.Elapsed.TotalSeconds > duration)
                {
                    SolviraPackageDebug.LogWarning("Timeout", "Can't find the platforms.", StaticVR_Manager.Verbose, new string[] { "StaticVR" });
                    return new Stop();
                }
            }

            // If the connection to both platforms are established 
            if (((StaticVR_Manager.CurrentForcePlateDevice as ForcePlateDevice_KFORCEPlates)?.GetLeftPlatform()?.GetSerialPort()?.IsOpen ?? false) &&
                ((StaticVR_Manager.CurrentForcePlateDevice as ForcePlateDevice_KFORCEPlates)?.GetRightPlatform()?.GetSerialPort()?.IsOpen ?? false))
            {
                // Both ports being open is the only condition for Running; data flow is checked in
                // that state, not here.
                return new StaticVRState_Running();
            }

            var portNames = GetPossiblePortNames(blackList);

            // If the number of port is not sufficant
            if (portNames.Length < 2)
            {
                // With fewer than two candidate ports nothing is probed on this call, and the
                // check repeats on the next Process.
                return base.Process();
            }

            // Ports for which KFORCEResearch.OpenedOnPort is true are left alone, so later Process
            // calls do not start a second probe on the same port.
            List<string> ports = portNames.ToList().FindAll(x => !KFORCEResearch.OpenedOnPort(x)).ToList();
            SolviraPackageDebug.Log("Searching for platforms on COM ports", $"Start thread on ports : {String.Join(", ", ports)}\nSkip searching on already opened ports : {String.Join(", ", portNames.ToList().FindAll(x => KFORCEResearch.OpenedOnPort(x)).ToList())}", StaticVR_Manager.Verbose, new string[] { "StaticVR" });

            foreach (string portName in ports)
            {
                if (KFORCEResearch.OpenedOnPort(portName))
                {
                    SolviraPackageDebug.Log($"Already onpened port {portName}", $"", StaticVR_Manager.Verbose, new string[] { "StaticVR" });
                    continue;
                }

                SolviraPackageDebug.Log($"Search on port {portName}", $"", StaticVR_Manager.Verbose, new string[] { "StaticVR" });
                // Each probe reports back through one of the three callbacks below.
                new KFORCEResearch(portName, InvalidPortCallback, LeftPlatformFoundCallback, RightPlatformFoundCallback).Start();
            }

            return base.Process();
        }
        protected virtual string[] GetPossiblePortNames(string[] blackList)
        {
            // Names are filtered in reverse order so that RemoveAt does not shift entries still to
            // be checked; duplicates are dropped afterwards.
            var portNames = SerialPort.GetPortNames().ToList();
            for (int n = portNames.Count - 1; n >= 0; --n)
            {
                if (blackList.ToList().Find(blackListedPortName => portNames[n].EndsWith(blackListedPortName)) != null)
                {
                    portNames.RemoveAt(n);
                }
            }
            return portNames.Distinct().ToArray();
        }

        public override void Exit()
        {
            SolviraPackageDebug.Log("Exit State_Research", "", StaticVR_Manager.Verbose, new string[] { "StaticVR" });
            KFORCEResearch.CloseAll();
            base.Exit();
        }

        public override int GetStateID()
        {
            return (int)StaticVRStateID.Search;
        }

        /// <summary>
        /// This function is called if the specific port used do not match
        /// </summary>
        /// <param name="research"></param>
        protected virtual void InvalidPortCallback(KFORCEResearch research, Exception e)
        {
            // The exception is not logged; the probe is only closed.
            research.Close();
        }

        /// <summary>
        /// This function is called when the left platform is found
        /// </summary>
        /// <param name="research"></param>
        protected virtual void LeftPlatformFoundCallback(KFORCEResearch research)
        {
            SolviraPackageDebug.Log($"Left platform detected", $"Found on port {research.GetPortName()}", new string[] { "StaticVR" });
            SerialPort serialPort = research.GetSerialPort();
            // The probe's port becomes the device's left plate; once both plates hold open ports,
            // Process moves to Running.
            ForcePlateDevice_KFORCEPlates.Current.InitializeLeftPlatform(serialPort);
        }

        /// <summary>
        /// This function is called when the right platform is found
        /// </summary>
        /// <param name="research"></param>
        protected virtual void RightPlatformFoundCallback(KFORCEResearch research)
        {
            SolviraPackageDebug.Log($"Right platform detected", $"Found on port {research.GetPortName()}", new string[] { "StaticVR" });
            SerialPort serialPort = research.GetSerialPort();
            // The probe's port becomes the device's right plate, by the same route as the left.
            ForcePlateDevice_KFORCEPlates.Current.InitializeRightPlatform(serialPort);
        }
    }
}
