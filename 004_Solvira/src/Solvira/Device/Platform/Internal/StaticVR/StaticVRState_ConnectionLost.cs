using System.IO.Ports;
using UnityEngine;

namespace Solvira.Device.Platform.Internal.StaticVR
{
    /// <summary>
    /// This state is the one enter when the connection with any platform is lost. It aims to reetablish the connection.
    /// </summary>
    public class StaticVRState_ConnectionLost : StaticVRState_Research
    {
        /// <summary>
        /// Reuses the whole search but allows 60 seconds instead of 15 before giving up in
        /// Optionnal mode.
        /// </summary>
        public override void Enter()
        {
            base.Enter();
            // Set after base.Enter because that call resets duration to 15.
            duration = 60f;
        }

        public override int GetStateID()
        {
            return (int)StaticVRStateID.ConnectionLost;
        }
    }
}
