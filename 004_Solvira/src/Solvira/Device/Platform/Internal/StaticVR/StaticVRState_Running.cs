/*
 * Keeps the plates in use while they stay connected. Entering marks StaticVR as detected in the
 * device settings. Each Process call checks for shutdown, asks the device whether data is still
 * flowing and then has it compute centres of pressure. A stopped flow or any exception during that
 * work moves the machine to StaticVRState_ConnectionLost, which searches the ports again with a 60
 * s timeout.
 */
using System.Linq;
using System.IO.Ports;
using System.Diagnostics;
using System;
using UnityEngine;

using Solvira.Utility.StateMachine;
using Solvira.PatientManager.Settings;

namespace Solvira.Device.Platform.Internal.StaticVR
{
    /// <summary>
    /// This state is the running state. It set the class in a Running Mode and manage the dataflow received from the platform.
    /// </summary>
    public class StaticVRState_Running : StaticVRState
    {
        protected bool detectedError;

        public override void Enter()
        {
            SolviraPackageDebug.Log("Enter State_Running", "", StaticVR_Manager.Verbose, new string[] { "StaticVR" });

            DeviceSettings.StaticVRDetected();
            detectedError = false;
            base.Enter();

        }

        public override Solvira.Utility.StateMachine.State Process()
        {
            // Shutdown is checked first, so Closure wins over any connection error on the same
            // call.
            if (StaticVR_Manager.IsShutdownInProgress())
                return new StaticVRState_Closure();

            if (detectedError)
            {
                SolviraPackageDebug.LogError("Connection Lost", $"Error detected on enter state", new string[] { "StaticVR" });
                return new StaticVRState_ConnectionLost();
            }

            try
            {
                // If the current device is not a ForcePlateDevice_KFORCEPlates, the as-cast yields
                // null and this call throws; the catch below turns that into ConnectionLost as
                // well.
                if (!(StaticVR_Manager.CurrentForcePlateDevice as ForcePlateDevice_KFORCEPlates).IsDataFlow())
                {
                    SolviraPackageDebug.LogError("Connection Lost", $"Data flow was stopped", new string[] { "StaticVR" });
                    return new StaticVRState_ConnectionLost();
                }

                (StaticVR_Manager.CurrentForcePlateDevice as ForcePlateDevice_KFORCEPlates).GetCoPFromKFORCEPlates();
            }
            catch (Exception e)
            {
                SolviraPackageDebug.LogException("Exception catched during communication process", e, new string[] { "StaticVR" });
                return new StaticVRState_ConnectionLost();
            }
            return base.Process();
        }

        public override void Exit()
        {
            SolviraPackageDebug.Log("Exit State_Running", "", StaticVR_Manager.Verbose, new string[] { "StaticVR" });
            base.Exit();
        }

        public override int GetStateID()
        {
            return (int)StaticVRStateID.Running;
        }
    }
}
