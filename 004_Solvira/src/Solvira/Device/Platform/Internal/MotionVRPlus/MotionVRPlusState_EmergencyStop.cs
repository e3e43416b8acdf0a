/*
 * State for an emergency stop: Enter starts an emergency close of the actuator without waiting for
 * it, and Process adds no transition of its own, leaving any further step to the base state.
 */
using Solvira.Utility.StateMachine;
using static Solvira.Device.Platform.StatePredicates;

namespace Solvira.Device.Platform.Internal.MotionVRPlus
{    
    public class MotionVRPlusState_EmergencyStop : MotionVRPlusState 
    {
        public override void Enter()
        {
            SolviraPackageDebug.Log("Enter State_EmergencyStop", verbose: MotionVRPlus_Manager.Verbose, classes_name: classes_name);

            // The returned task is not awaited, so Enter returns at once.
            MotionVRPlus_Manager.CurrentSurgeDevice.CloseSCN6(true);
        }
        public override Solvira.Utility.StateMachine.State Process()
        {
            return base.Process();
        }
        
        public override void Exit()
        {
            SolviraPackageDebug.Log("Exit State_EmergencyStop", verbose: MotionVRPlus_Manager.Verbose, classes_name: classes_name);
        }
        public override int GetStateID()
        {
            return (int)MotionVRPlus_Manager.StateID.EmergencyStop;
        }
    }

}
