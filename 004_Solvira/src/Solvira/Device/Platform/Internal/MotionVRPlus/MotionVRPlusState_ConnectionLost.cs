/*
 * Recovery state for a failed actuator link. It sends an emergency close and waits for it to
 * finish. It returns to Running as soon as the actuator reports ready, and otherwise defers to the
 * inherited search behaviour.
 */
using Solvira.Utility.StateMachine;
using System.Diagnostics;

namespace Solvira.Device.Platform.Internal.MotionVRPlus
{
    public class MotionVRPlusState_ConnectionLost : MotionVRPlusState_Research
    {
        bool closed;
        public override void Enter()
        {
            SolviraPackageDebug.Log("Enter State_ConnectionLost", verbose: MotionVRPlus_Manager.Verbose, classes_name: classes_name);

            timer = new Stopwatch();
            timer.Start();

            // Set only after the close task completes; if that task faults, the await throws
            // inside the continuation, this stays false and Process keeps returning this state.
            closed = false;
            MotionVRPlus_Manager.CurrentSurgeDevice.CloseSCN6(true).ContinueWith(async res =>
            {
                await res;
                closed = true;
            });
        }

        public override Solvira.Utility.StateMachine.State Process()
        {

            if (!closed)
                return this;

            if( MotionVRPlus_Manager.CurrentSurgeDevice.IsSCN6Ready()){
                return new MotionVRPlusState_Running();
            }

            return base.Process();
        }

        public override void Exit()
        {
            SolviraPackageDebug.Log("Exit State_ConnectionLost", verbose: MotionVRPlus_Manager.Verbose, classes_name: classes_name);
 
        }

         public override int GetStateID()
         {
            return (int)MotionVRPlus_Manager.StateID.ConnectionLost;
        }
    }    
}
