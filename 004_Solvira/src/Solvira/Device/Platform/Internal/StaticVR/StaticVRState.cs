/*
 * Abstract base for StaticVR states whose GetState casts the state's GetStateID value to the State
 * enum.
 */
using UnityEngine;
using Solvira.Math.SpecialStructures;
using Solvira.Utility;

namespace Solvira.Device.Platform.Internal.StaticVR
{
    public abstract class StaticVRState : StateMachine.State
    {
        #region Unity's Methodes
        public virtual State GetState()
        {
            return (State)GetStateID();
        }
        #endregion
    }
}
