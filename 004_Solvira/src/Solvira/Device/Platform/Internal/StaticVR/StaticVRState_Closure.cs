/*
 * Shuts the plates down in two steps. Entering the state stops both plates' data streams, Process
 * waits until more than 0.1 s has passed and then quits the state machine, and leaving the state
 * closes both platforms' ports. A missing plate, or a device of another type, is skipped through
 * the null-conditional calls.
 */
using System.IO.Ports;
using System.Diagnostics;
using UnityEngine;
using Solvira.Utility.StateMachine;

namespace Solvira.Device.Platform.Internal.StaticVR
{
    /// <summary>
    /// This state is the closure state. It closes the connection with the platforms.
    /// </summary>
    public class StaticVRState_Closure : StaticVRState
    {
        protected float duration = 0.1f;
        protected Stopwatch timer;

        public override void Enter()
        {
            SolviraPackageDebug.Log("Enter State_Closure", "", StaticVR_Manager.Verbose, new string[] { "StaticVR" });
            (StaticVR_Manager.CurrentForcePlateDevice as ForcePlateDevice_KFORCEPlates)?.GetLeftPlatform()?.StopDataFlow();
            (StaticVR_Manager.CurrentForcePlateDevice as ForcePlateDevice_KFORCEPlates)?.GetRightPlatform()?.StopDataFlow();
            // The stopwatch starts after the stop commands, so the 0.1 s delay is counted from the
            // moment both streams were told to stop.
            timer = new Stopwatch();
            timer.Start();

            base.Enter();
        }

        public override Solvira.Utility.StateMachine.State Process()
        {
            // Until the delay passes, the base processing runs. The Quit returned afterwards
            // carries StaticVRStateID.None.
            if (timer.Elapsed.TotalSeconds > duration)
                return new Solvira.Utility.StateMachine.Quit(StaticVRStateID.None);
            return base.Process();
        }

        public override void Exit()
        {
            SolviraPackageDebug.Log("Exit State_Closure", "", StaticVR_Manager.Verbose, new string[] { "StaticVR" });
            (StaticVR_Manager.CurrentForcePlateDevice as ForcePlateDevice_KFORCEPlates)?.CloseLeftPlatform();
            (StaticVR_Manager.CurrentForcePlateDevice as ForcePlateDevice_KFORCEPlates)?.CloseRightPlatform();
            base.Exit();
        }

        public override int GetStateID()
        {
            return (int)StaticVRStateID.Closure;
        }
    }
}
