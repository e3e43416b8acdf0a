/*
 * Base for state-machine states that expose their integer ID as a State value.
 */
using Solvira.Utility;

namespace Solvira.Device.Platform.Internal.StaticVR
{
    public abstract class AMTIState : StateMachine.State
    {
        public abstract override int GetStateID();
        /// <summary>
        /// A direct cast, so each ID should equal a State member's value.
        /// </summary>
        public virtual State GetState() => (State)GetStateID();
    }
}
