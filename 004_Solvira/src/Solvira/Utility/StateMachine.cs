/*
 * Drives a frame-based state machine in which each Process call asks the current State for its
 * successor and switches only when a different object comes back. A switch exits the old state,
 * enters the new one, stores the new current state, and only then calls the old state's
 * OnNextStep. A null successor stops the machine. The last known ID is kept so GetStateID still
 * answers after it stops.
 */
using UnityEngine;

namespace Solvira.Utility
{
    public class StateMachine
    {
        public abstract class State
        {
            object[] _args { get; set; }

            /// <summary>
            /// The arguments are stored privately and are not exposed to subclasses.
            /// </summary>
            public State(params object[] args)
            {
                _args = args;
            }

            /** Executed when the state is entered */
            public virtual void Enter()
            {
            }

            /** 
		     * Executed each frame, allows to define transition.
		     * Returns the state to switch to in the next frame.
		     */
            public virtual State Process()
            {
                return this;
            }

            /** Executed when the state is exited */
            public virtual void Exit()
            {
            }

            /** Additional optional method to identify states */
            public virtual int GetStateID()
            {
                return 0;
            }

            /** Executed after the next state has been entered */
            public virtual void OnNextStep()
            {
            }
        }

        public class Stop : State
        {
            protected int ID; 

            public Stop(int ID) : base()
            {
                this.ID = ID;
            }

            public override State Process()
            {
                // Returning null makes the machine exit this state and stop on the next Process
                // call.
                return null;
            }

            public override int GetStateID()
            {
                return ID;
            }
        }

        public class Quit : Stop
        {
            public Quit(int ID) : base(ID)
            {
            }

            /// <summary>
            /// Runs after the machine has already switched to null, so Exit has been called before
            /// the application quits.
            /// </summary>
            public override void OnNextStep()
            {
                Debug.Log("APPLICATION.QUIT");
                Application.Quit();
            }
        }

        private State _currentState;
        /// <summary>
        /// Holds the ID of the state most recently entered or exited. This is the value GetStateID
        /// reports once no state is current.
        /// </summary>
        private int _lastID;

        /* Initialize the StateMachine with the specified state */
        public StateMachine(State defaultState)
        {
            // Passing null leaves the machine not running from the start.
            SetState(defaultState);
        }

        /* Process the StateMachine for this frame */
        public void Process()
        {
            if (_currentState != null)
            {
                State nextState = _currentState.Process();
                // Comparison is by reference, so returning this keeps the state without calling
                // Exit or Enter again.
                if (nextState != _currentState)
                {
                    SetState(nextState);
                }
            }
        }

        void SetState(State targetState)
        {
            // Setting the current state again does nothing, so ForceState cannot re-enter the
            // active state.
            if (targetState != _currentState)
            {
                if (_currentState != null)
                {
                    _lastID = _currentState.GetStateID();
                    _currentState.Exit();
                }
                if(targetState != null)
                {
                    targetState.Enter();
                    // When targetState is null, _lastID keeps the exiting state's ID. For example,
                    // Stop(3) followed by null gives IsRunning false and GetStateID 3.
                    _lastID = targetState.GetStateID();
                }

                State prevState = _currentState;
                _currentState = targetState;

                if (prevState != null)
                {
                    prevState.OnNextStep();
                }
            }
        }

        public void ForceState(State targetState)
        {
            SetState(targetState);
        }

        public bool IsRunning()
        {
            return _currentState != null;
        }

        public int GetStateID()
        {
            return _currentState == null ? _lastID : _currentState.GetStateID();
        }
    }
}
