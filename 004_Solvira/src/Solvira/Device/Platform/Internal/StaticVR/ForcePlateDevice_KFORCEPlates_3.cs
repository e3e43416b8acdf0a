/*
 * Sets up the third KFORCE plate model on top of the base plate device. It loads plate size,
 * spacing and coefficient from the current project's package settings. When the project, its
 * package data or that settings entry is null, it falls back to built-in vectors. It reports its
 * state from the shared state machine and keeps the target frequency within 75 to 1000.
 */
using System.IO.Ports;
using UnityEngine;
using Solvira.Tools;

namespace Solvira.Device.Platform.Internal.StaticVR
{
    public class ForcePlateDevice_KFORCEPlates_3 : ForcePlateDevice_KFORCEPlates
    {

        public override void Start()
        {
            base.Start();
            // Start sets the geometry and a default target frequency of 270. Initialize repeats
            // the same geometry and adds the coefficient, so size and spacing end up identical
            // whichever of the two runs last.
            _platformModelSettings.platformSize = Projects.GetProject()?.PackageData?.staticVR_staticVR_3_Settings?.platformSize ?? new Vector2(138f, 293f);
            _platformModelSettings.platformSpace = Projects.GetProject()?.PackageData?.staticVR_staticVR_3_Settings?.platformSpace ?? new Vector2(271.6f, 0);
            _targetFrequency = 270;
        }

        public override void Initialize()
        {
            base.Initialize();
            _platformModelSettings.platformSize = Projects.GetProject()?.PackageData?.staticVR_staticVR_3_Settings?.platformSize ?? new Vector2(138f, 293f);
            _platformModelSettings.platformSpace = Projects.GetProject()?.PackageData?.staticVR_staticVR_3_Settings?.platformSpace ?? new Vector2(271.6f, 0);
            coefficient = Projects.GetProject()?.PackageData?.staticVR_staticVR_3_Settings?.coefficent ?? new Vector2(1.1160764f, 1.2310925f);
        }

        public override State GetState()
        {
            // A missing or stopped state machine is logged and reported as Disabled rather than
            // throwing.
            if (_stateMachine == null || !_stateMachine.IsRunning())
            {
                if (_stateMachine == null)
                    Debug.LogError("StateMachine null !");
                else if (!_stateMachine.IsRunning())
                    Debug.LogError("StateMachine not running !");
                return State.Disabled;
            }
            // The state machine's numeric ID is cast straight to State, so the two numberings must
            // match.
            return (State)_stateMachine.GetStateID();
        }

        public override void SetTargetFrequency(int targetFrequency)
        {
            // Out-of-range requests are clamped rather than rejected: 50 becomes 75 and 2000
            // becomes 1000.
            _targetFrequency = Mathf.Clamp(targetFrequency, 75, 1000);
        } 
    }
}
