/*
 * AMTI running state. Enter creates a ThreadController under the manager's transform, runs the
 * device's reading loop on it and then starts the data flow. Each Process call gathers
 * measurements with GetDataFromPlate, unless a shutdown is in progress, which moves to closure.
 * Exit stops the data flow before it stops the thread, the reverse of Enter's order.
 */
using UnityEngine;
using Solvira.Utility;
using Solvira.Device.Platform.Internal.StaticVR;

namespace Solvira.Device.Platform.Internal.StaticVR
{
    public class AMTIState_Running : AMTIState
    {
        private Device.Platform.Internal.StaticVR.ForcePlateDevice_AMTI device;

        public override void Enter()
        {
            // In case critical failure
            SolviraPackageDebug.Log("Enter State_Running", "", StaticVR_Manager.Verbose, new string[] { "StaticVR" });
            device = StaticVR_Manager.CurrentForcePlateDevice as Device.Platform.Internal.StaticVR.ForcePlateDevice_AMTI;

            // Make it asynchronous, if it is not already asynchronous.
            device._readingThread = ThreadController.Instantiate(StaticVR_Manager.Instance.transform, "AMTI_ThreadController");
            // The controller is stored on the device so that Exit stops this same thread instance.
            device._readingThread.StartThread(device.Thread_ReadingLoop);

            // Start Dataflow.
            device.StartDataFlow();

            base.Enter();
        }

        public override StateMachine.State Process()
        {
            if (StaticVR_Manager.IsShutdownInProgress())
                return new AMTIState_Closure();

            // Gather the measurements from the plates.
            device.GetDataFromPlate();

            return base.Process();
        }

        public override void Exit()
        {
            device.StopDataFlow();
            device._readingThread.StopThread();

            base.Exit();
        }

        public override int GetStateID()
        {
            return (int)State.Running;
        }
    }
}
