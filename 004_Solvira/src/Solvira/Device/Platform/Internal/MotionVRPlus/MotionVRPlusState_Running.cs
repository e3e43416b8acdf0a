/*
 * Streams the current motion settings to the actuator while the platform runs. Each Process call
 * checks emergency stop, shutdown and actuator failure first. Then, if no send is pending and the
 * wanted surge differs from the last acknowledged one, it sends the device's current settings and
 * waits for the reply before sending again.
 */
using Solvira.Device.Platform.Internal.Motorbox_MKI;
using Solvira.Utility.StateMachine;
using static Solvira.Device.Platform.StatePredicates;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

using UnityEngine;

namespace Solvira.Device.Platform.Internal.MotionVRPlus
{    
    public class MotionVRPlusState_Running : MotionVRPlusState 
    {
        Task<bool> _result;

        /// <summary>
        /// Last surge acknowledged by the actuator; it starts null, so if movement is canceled from
        /// the start nothing is sent.
        /// </summary>
        SurgeData _lastSentSurge;
        public override void Enter()
        {
            SolviraPackageDebug.Log("Enter State_Running", verbose: MotionVRPlus_Manager.Verbose, classes_name: classes_name);
            _result = null;
        }
        public override Solvira.Utility.StateMachine.State Process()
        {
            if( MotionVRPlus_Manager.IsEmergencyStop() )
                return new MotionVRPlusState_EmergencyStop();

            if ( MotionVRPlus_Manager.IsShutdownInProgress() )
                return new MotionVRPlusState_Closure();

            if( MotionVRPlus_Manager.CurrentSurgeDevice.GetSCN6().FailureHappened ) {
                return new MotionVRPlusState_ConnectionLost();
            }

            if (_result == null)
            {
                // A canceled movement is represented by null, so a change to or from canceled
                // counts as a difference.
                var surge       = MotionVRPlus_Manager.MovementCanceled ? null : new SurgeData(MotionVRPlus_Manager.GetDataToSend());
                if (surge != _lastSentSurge)
                {
                    _result = MotionVRPlus_Manager.CurrentSurgeDevice.SendCurrentSettings();
                    // On failure _result is not cleared, so no later settings are sent from this
                    // state.
                    _result.ContinueWith(async res => {
                        if (await res)
                        {
                            _lastSentSurge = surge;
                            _result = null;
                        }
                        else
                            SolviraPackageDebug.LogError("Communication Error", "Can't send position", classes_name: classes_name);
                    });
                }
                
            }
            return base.Process();
        }
        
        public override void Exit()
        {
            SolviraPackageDebug.Log("Exit State_Running", verbose: MotionVRPlus_Manager.Verbose, classes_name: classes_name);
        }
        public override int GetStateID()
        {
            return (int)MotionVRPlus_Manager.StateID.Running;
        }
    }

}
