/*
 * AMTI force plate shutdown state. Enter asks the current AMTI device to close its DLL as a task,
 * and each Process call polls that task. Once the task has completed, Process returns a
 * StateMachine.Quit; until then it defers to the base state, and the state reports the Blocked ID
 * throughout.
 */
using System.Threading.Tasks;
using UnityEngine;
using Solvira.Utility;
using Solvira.Device.Platform.Internal.StaticVR;

namespace Solvira.Device.Platform.Internal.StaticVR
{
    public class AMTIState_Closure : AMTIState
    {
        private Task closureTask;

        public override void Enter()
        {
            // In case critical failure
            SolviraPackageDebug.Log("Enter State_Closure", "", StaticVR_Manager.Verbose, new string[] { "StaticVR" });
            Device.Platform.Internal.StaticVR.ForcePlateDevice_AMTI device = StaticVR_Manager.CurrentForcePlateDevice as Device.Platform.Internal.StaticVR.ForcePlateDevice_AMTI;

            // The task is only stored here; Process checks IsCompleted on each step, so Enter
            // returns without waiting for the DLL to close.
            closureTask = device.CloseDLL();

            base.Enter();
        }

        public override StateMachine.State Process()
        {
            if (closureTask.IsCompleted)
                return new StateMachine.Quit();

            return base.Process();
        }

        public override void Exit()
        {
            SolviraPackageDebug.Log("Exit State_Closure", "", StaticVR_Manager.Verbose, new string[] { "StaticVR" });

            base.Exit();
        }

        public override int GetStateID()
        {
            return (int)State.Blocked;
        }
    }
}
