/*
 * AMTI search state. Enter starts the device's DLL initialisation as a task, with 512 as its
 * argument, and starts a stopwatch. Each Process call first checks for a shutdown, which leads to
 * the closure state. When usage is Optionnal, it then checks for a timeout. After that it looks at
 * the DLL task. A true result leads to InitPlate and then the running state. A false result, or a
 * failed InitPlate, logs an error and also leads to closure.
 */
using System.Diagnostics;
using System.Threading.Tasks;
using UnityEngine;
using Solvira.Utility;
using Solvira.Device.Platform.Internal.StaticVR;

namespace Solvira.Device.Platform.Internal.StaticVR
{
    public class AMTIState_Research : AMTIState
    {
        /// <summary>
        /// Timeout in seconds, checked only when usage is Optionnal; Enter resets it to 15 on every
        /// entry, so each search gets the full window.
        /// </summary>
        protected float duration = 15f;
        protected Stopwatch timer;
        private Task<bool> _dll_intialisation;
        private ForcePlateDevice_AMTI device;

        public override void Enter()
        {
            // In case critical failure
            SolviraPackageDebug.Log("Enter State_Research", "", StaticVR_Manager.Verbose, new string[] { "StaticVR" });
            device = StaticVR_Manager.CurrentForcePlateDevice as Device.Platform.Internal.StaticVR.ForcePlateDevice_AMTI;

            _dll_intialisation = device.InitDLL(512);

            duration = 15f;
            timer = new Stopwatch();
            timer.Start();

            base.Enter();
        }

        public override StateMachine.State Process()
        {
            if (StaticVR_Manager.IsShutdownInProgress())
                return new AMTIState_Closure();

            // Must be initialize !
            if (StaticVR_Manager.Instance.usage == Usage.Optionnal)
            {
                // Seconds since Enter, so with the default 15 a reading of 15.2 stops the machine
                // with a warning, while any other usage waits with no limit.
                if (timer.Elapsed.TotalSeconds > this.duration)
                {
                    SolviraPackageDebug.LogWarning("Timeout", "Can't find the platforms.", StaticVR_Manager.Verbose, new string[] { "StaticVR" });
                    return new Utility.StateMachine.Stop();
                }
            }

            // Checked after the shutdown and timeout tests, so on a step where either of them
            // returns, a finished initialisation is not acted on.
            if (_dll_intialisation.IsCompleted)
            {
                if (_dll_intialisation.Result)
                {
                    // Plate setup runs on this Process call and only after the DLL reported
                    // success; both failure branches fall through to the closure state.
                    bool success = device.InitPlate();
                    if (success)
                        return new AMTIState_Running();
                    else
                        UnityEngine.Debug.LogError("Critical error: cannot initialize the plates !");
                }
                else
                    UnityEngine.Debug.LogError("Critical error: cannot initialize the DLL !");

                return new AMTIState_Closure();
            }

            return base.Process();
        }

        public override void Exit()
        {
            base.Exit();
        }

        public override int GetStateID()
        {
            return (int)State.Searching;
        }
    }
}
