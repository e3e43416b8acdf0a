/*
 * Brings the actuator into service one send at a time: initial speed, initial surge position, then
 * the running speed from the data to send, after which it switches to Running. Each Process call
 * first checks emergency stop, shutdown and actuator failure, in that order, and these take
 * priority over the sequence. A step starts only when no send is pending, and Result advances it
 * once the send reports true. Enter also reports the platform as detected to the device settings.
 */
using Solvira.Device.Platform.Internal.Motorbox_MKI;
using Solvira.Utility.StateMachine;
using static Solvira.Device.Platform.StatePredicates;
using System.Threading.Tasks;
using UnityEngine.UIElements;

namespace Solvira.Device.Platform.Internal.MotionVRPlus
{
    
    public class MotionVRPlusState_Initialization : MotionVRPlusState
    {
        int _increment;
        public float _delay;

        /// <summary>
        /// Pending send of the current step; while non-null, the next step is not started.
        /// </summary>
        Task<bool> _result;
        public override void Enter()
        {
            SolviraPackageDebug.Log("Enter State_Initialization", verbose: MotionVRPlus_Manager.Verbose, classes_name: classes_name);
            Solvira.PatientManager.Settings.DeviceSettings.MotionVRPlusDetected();
            _increment = 0;
            _result = null;
            _delay = 2.0f;
}

        public override Solvira.Utility.StateMachine.State Process()
        {
            if ( MotionVRPlus_Manager.IsEmergencyStop() )
                return new MotionVRPlusState_EmergencyStop();

            if ( MotionVRPlus_Manager.IsShutdownInProgress() )
                return new MotionVRPlusState_Closure();
            
            DynamicSurgeDevice_MotionVRPlus device = MotionVRPlus_Manager.CurrentSurgeDevice; 
            if( device.GetSCN6().FailureHappened ) {
                return new MotionVRPlusState_ConnectionLost();
            }

            // Same countdown as in Closure. It drops by 0.1 per call from 2.0 and delays only step
            // 2, so the final speed goes out no sooner than about twenty calls after Enter.
            _delay -= 0.1f;
            if ( _delay > 0 && _increment == 2 ) {
                
                return base.Process();
            }
            // While a send is pending this block is skipped and the state just waits.
            if (_result == null)
            {
                switch (_increment)
                {
                    case 0:
                        {
                            _result = device.SendSpeedToActuator(MotionVRPlus_Manager.GetInitialData().Speed);
                            UnityEngine.Debug.Log("Send speed : " + MotionVRPlus_Manager.GetInitialData().Speed);

                            break;
                        }
                    case 1:
                        {
                            _result = device.SendSurgeToActuator(MotionVRPlus_Manager.GetInitialData().Surge);
                            UnityEngine.Debug.Log("Send surge : " + MotionVRPlus_Manager.GetInitialData().Surge);
                            break;
                        }
                    case 2:
                        {
                            // Step 2 switches from the initial speed to the speed in the current
                            // data to send.
                            _result = device.SendSpeedToActuator(MotionVRPlus_Manager.GetDataToSend().Speed);
                            UnityEngine.Debug.Log("Send speed : " + MotionVRPlus_Manager.GetDataToSend().Speed);
                            break;
                        }
                    case 3:
                        {
                            // Reached on the first call after the final speed is acknowledged.
                            return new MotionVRPlusState_Running();
                        }
                }
                if (_result != null)
                {
                    _result.ContinueWith(Result);
                }
                else
                {
                    Result(null);
                }
            }

            return base.Process();
        }
        /// <summary>
        /// Runs as the task continuation. A false result logs which step failed and leaves
        /// _increment and _result as they are, so the same step is not retried and no later step
        /// starts.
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
                        SolviraPackageDebug.LogError("Communication error", "Can't set initial position",classes_name:classes_name);
                        break;
                    case 2:
                        SolviraPackageDebug.LogError("Communication error", "Can't set final speed", classes_name: classes_name);
                        break;
                }
        }

        public override void Exit()
        {
            SolviraPackageDebug.Log("Exit State_Initialization", verbose: MotionVRPlus_Manager.Verbose, classes_name: classes_name);
        }

        public override int GetStateID()
        {
            return (int)MotionVRPlus_Manager.StateID.Initialization;
        }
    }

}
