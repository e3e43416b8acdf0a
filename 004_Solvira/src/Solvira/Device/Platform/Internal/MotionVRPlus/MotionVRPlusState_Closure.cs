/*
 * Shuts the platform down in steps, starting a step on a Process call only after the previous send
 * has completed: restore the initial speed, restore the initial surge, close the actuator, then
 * switch to Quit. Every call first returns Quit if the device or its actuator is missing or has
 * failed. Result runs as the continuation of each send. It advances the step and clears the
 * pending task, so a later call can start the next step.
 */
using Solvira.Device.Platform.Internal.Motorbox_MKI;
using Solvira.Utility.StateMachine;
using static Solvira.Device.Platform.StatePredicates;
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Solvira.Device.Platform.Internal.MotionVRPlus
{    
    public class MotionVRPlusState_Closure : MotionVRPlusState 
    {
        /// <summary>
        /// Step index: 0 restores the initial speed, 1 the initial surge, 2 closes the actuator,
        /// and 3 or more leaves for Quit. Only Result advances it.
        /// </summary>
        int _increment;

        /// <summary>
        /// Send of the current step that is still in flight; while it is non-null, Process starts
        /// nothing new.
        /// </summary>
        Task<bool> _result;
                /// <summary>
                /// Countdown that starts at 2.0 and drops by 0.1 on every Process call. It holds
                /// back step 2 only, so the close starts no sooner than about the twentieth call
                /// after Enter.
                /// </summary>
                public float _delay;

        public override void Enter()
        {
            SolviraPackageDebug.Log("Enter State_Closure", verbose: MotionVRPlus_Manager.Verbose, classes_name: classes_name);
            _increment = 0;
            _result = null;
            _delay = 2.0f;
        }

        /// <summary>
        /// Wraps the close so it yields a Task&lt;bool&gt; that is true once the close finishes,
        /// letting step 2 go through the same Result path as the sends.
        /// </summary>
        private async Task<bool> CloseSCN6(DynamicSurgeDevice_MotionVRPlus device)
        {
            await device.CloseSCN6(false);
            return true;
        }

        public override Solvira.Utility.StateMachine.State Process()
        {
            var device = MotionVRPlus_Manager.CurrentSurgeDevice;
            try
            {
                // Checked before every step; if the health check itself throws, the error is only
                // logged and the sequence carries on.
                if (device == null || device.GetSCN6() == null || device.GetSCN6().FailureHappened)
                    return new Quit((int) MotionVRPlus_Manager.StateID.Quit);
            }
            catch (Exception)
            {
                UnityEngine.Debug.LogError("FailureHappened but cannot do anything !");
            }

            // Example: if steps 0 and 1 are done by the fifth call, _delay is about 1.5, and the
            // close waits about fifteen more calls.
            _delay -= 0.1f;
            if ( _delay > 0 && _increment == 2 ) {
                
                return base.Process();
            }
            if (_result == null)
            {
                switch (_increment)
                {
                    case 0:
                        {
                            try
                            {
                                // If starting the send throws, _result stays null and Result(null)
                                // below counts the step as done, so the sequence moves on without
                                // it.
                                _result = device.SendSpeedToActuator(MotionVRPlus_Manager.GetInitialData().Speed);
                            }
                            catch (Exception e) { UnityEngine.Debug.LogError("Cannot set speed !" + e.Message); }

                            break;
                        }
                    case 1:
                        {
                            try
                            {
                                _result = device.SendSurgeToActuator(MotionVRPlus_Manager.GetInitialData().Surge);
                            }
                            catch (Exception e) { UnityEngine.Debug.LogError("Cannot set surge !" + e.Message); }

                            break;
                        }
                    case 2:
                        {
                            try
                            {
                                _result = CloseSCN6(device);
                            }
                            catch (Exception e) { UnityEngine.Debug.LogError("Cannot close device !" + e.Message); }

                            break;
                        }
                    default:
                        {
                            try
                            {
                                return new Quit((int) MotionVRPlus_Manager.StateID.Quit);
                            }
                            catch (Exception e) { UnityEngine.Debug.LogError("Cannot leave the statemachine !" + e.Message); break; }
                        }
                }
                try
                {
                    if (_result != null)
                    {
                        _result.ContinueWith(Result);
                    }
                    else
                    {
                        Result(null);
                    }
                }
                catch (Exception e) { UnityEngine.Debug.LogError("Cannot read the closure state !" + e.Message); }
            }
            return base.Process();
        }
        /// <summary>
        /// A null task or a true result moves on to the next step. A false result logs that step's
        /// error and leaves both _increment and _result unchanged, so Process starts no further
        /// step.
        /// </summary>
        async void Result(Task<bool> res)
        {
            if (res == null || await res)
            {
                _increment++;
                _result = null;
            }
            else switch (_increment)
                {
                    case 0:
                        SolviraPackageDebug.LogError("Communication error", "Can't set initial speed", classes_name: classes_name);
                        break;

                    case 1:
                        SolviraPackageDebug.LogError("Communication error", "Can't set initial position", classes_name: classes_name);
                        break;
                    case 2:
                        SolviraPackageDebug.LogError("Communication error", "Can't close the SCN6 actuator", classes_name: classes_name);
                        break;
                }
        }

        public override void Exit()
        {
            SolviraPackageDebug.Log("Exit State_Closure", verbose: MotionVRPlus_Manager.Verbose, classes_name: classes_name);
        }

        public override int GetStateID()
        {
            return (int)MotionVRPlus_Manager.StateID.Closure;
        }
    }

}
