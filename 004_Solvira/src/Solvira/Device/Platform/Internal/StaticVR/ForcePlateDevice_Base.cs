/*
 * Base MonoBehaviour for a force plate device. It holds a nested geometry setting for two
 * side-by-side plates and a state machine whose state ID becomes the public State. PlatformSetting
 * merges the two plates' centre-of-pressure (CoP) readings into one CoP, weighted by load, with
 * each axis in -1..1. It also converts between that relative range and the real units of the total
 * footprint. The CoP and weight getters here log a warning and return zero, and Update, Activate
 * and Tare do nothing, so a concrete device overrides them. GetState reports Disabled until a
 * running machine exists.
 */
using System.IO.Ports;
using UnityEngine;
using Solvira.Utility;
using Solvira.Math.SpecialStructures;
using Solvira.Math.Filters;

namespace Solvira.Device.Platform.Internal.StaticVR
{
    public class ForcePlateDevice_Base : MonoBehaviour
    {
        /// <summary>
        /// Plate geometry: platformSize is one plate's extent and platformSpace the gap between the
        /// plates, whose sign on y decides in ComputeCoP which plate is aligned to the top.
        /// </summary>
        [System.Serializable]
        public class PlatformSetting
        {
            public Vector2 platformSize;
            public Vector2 platformSpace;

            /// <summary>
            /// Maps each plate's -1..1 CoP to 0..1 with InverseLerp, blends each axis with
            /// GetCoPAxis, then maps back to -1..1. Unlike ComputeCoP, y is treated the same way as
            /// x, with the plates spread along y by platformSize.y + platformSpace.y.
            /// </summary>
            public Vector2 GetCoP(Vector2 leftCoP, float leftWeight, Vector2 rightCoP, float rightWeight)
            {
                float newX = GetCoPAxis(Mathf.InverseLerp(-1, 1, leftCoP.x), leftWeight,
                    Mathf.InverseLerp(-1, 1, rightCoP.x), rightWeight,
                    platformSize.x, platformSize.x + platformSpace.x);
                float newY = GetCoPAxis(Mathf.InverseLerp(-1, 1, leftCoP.y), leftWeight,
                    Mathf.InverseLerp(-1, 1, rightCoP.y), rightWeight,
                    platformSize.y, platformSize.y + platformSpace.y);

                return new Vector2(newX - 0.5f, newY - 0.5f) * 2;
            }

            /// <summary>
            /// Relative -1..1 to real units: size (215,360) and space (277,0) give a total of
            /// (492,360), so relative (1,0) becomes (246,0), half the total width from the centre.
            /// </summary>
            public Vector2 ConvertCoP(Vector2 relativeCoP)
            {
                Vector2 totalSize = GetSize();
                return 0.5f * new Vector2(totalSize.x * relativeCoP.x, totalSize.y * relativeCoP.y);
            }

            /// <summary>
            /// Inverse of ConvertCoP, dividing by half the total size, so (246,0) maps back to
            /// (1,0) with the same geometry.
            /// </summary>
            public Vector2 ConvertCoPInverted(Vector2 realCOP)
            {
                Vector2 totalSize = GetSize();
                return new Vector2(realCOP.x / (totalSize.x * 0.5f), realCOP.y / (totalSize.y * 0.5f));
            }

            /// <summary>
            /// Places the left plate in 0..size/totalSpace and the right plate in its last
            /// size/totalSpace, then lerps by the right plate's share of weight. With 215 and 492,
            /// delta 0.5 gives about 0.2185 on the left and 0.7815 on the right, and equal weights
            /// give 0.5.
            /// </summary>
            private float GetCoPAxis(float leftDelta, float leftWeight, float rightDelta, float rightWeight, float size, float totalSpace)
            {
                // A total weight under 2 counts as nobody on the plates, and that axis reads
                // centre, 0.5 in this 0..1 space.
                if (leftWeight + rightWeight < 2)
                    return 0.5f;

                // Handle first half of image space
                float leftValue = leftDelta * size / totalSpace;

                // Handle right half of image space
                float rightValue = 1f - size / totalSpace + rightDelta * size / totalSpace;

                //Mix both halves
                return Mathf.Lerp(leftValue, rightValue, rightWeight / (leftWeight + rightWeight));
            }

            /// <summary>
            /// Zero total weight returns the centre. Each plate's CoP is normalised to 0..1 and
            /// scaled into the total footprint, with the left plate anchored at x=0 and the right
            /// at x=1. The weighted mean is mapped back to -1..1. With size (215,360) and space
            /// (277,0), two centred plates with equal weights give leftX about 0.2185, rightX about
            /// 0.7815 and a result of 0.
            /// </summary>
            public Vector2 ComputeCoP(Vector2 leftPlatformCoP, float leftWeight, Vector2 rightPlatformCoP, float rightWeight)
            {
                if (leftWeight + rightWeight == 0f)
                    return Vector2.zero;

                Vector2 totalSize = GetSize();

                // Get normalized CoP
                Vector2 leftCoP = (leftPlatformCoP + Vector2.one) / 2;
                Vector2 rightCoP = (rightPlatformCoP + Vector2.one) / 2;

                float leftX = leftCoP.x * platformSize.x / totalSize.x;
                // A non-negative y gap keeps the left plate at the bottom of the total height; a
                // negative gap anchors it to the top.
                float leftY = (platformSpace.y >= 0f) ? leftCoP.y * platformSize.y / totalSize.y : 1f - (1f - leftCoP.y) * platformSize.y / totalSize.y;

                float rightX = 1f - (1f - rightCoP.x) * platformSize.x / totalSize.x;
                // The right plate mirrors the left: a positive gap anchors it to the top, while
                // zero or negative keeps it at the bottom.
                float rightY = (platformSpace.y <= 0f) ? rightCoP.y * platformSize.y / totalSize.y : 1f - (1f - rightCoP.y) * platformSize.y / totalSize.y;

                Vector2 CoP = (new Vector2(leftX, leftY) * leftWeight + new Vector2(rightX, rightY) * rightWeight) / (leftWeight + rightWeight);

                return (CoP*2) - Vector2.one;
            }

            /// <summary>
            /// One plate plus the absolute gap on each axis, so a negative platformSpace still
            /// widens the footprint.
            /// </summary>
            public Vector2 GetSize()
            {
                return platformSize + new Vector2(Mathf.Abs(platformSpace.x), Mathf.Abs(platformSpace.y));
            }
        }

        protected Vector2 _centerOfGravity;
        protected StateMachine _stateMachine;                   // Internal StateMachine.
        /// <summary>
        /// Replaced by a fresh default in both Start and Initialize, so geometry must be assigned
        /// after those calls.
        /// </summary>
        internal PlatformSetting _platformModelSettings;

        public virtual void Start()
        {
            _platformModelSettings = new PlatformSetting();
        }

        /// <summary>
        /// An existing state machine is kept; a new one is made only when none exists yet.
        /// </summary>
        public virtual void Initialize()
        {
            _platformModelSettings = new PlatformSetting();

            if (_stateMachine == null)
                _stateMachine = new StateMachine();
        }

        public virtual void Update()
        {
        }

        public virtual void Activate()
        {
        }

        /// <summary>
        /// The current state's GetStateID is cast straight to State, so state classes must return
        /// State values.
        /// </summary>
        public virtual State GetState()
        {
            if (_stateMachine == null || !_stateMachine.IsRunning())
                return State.Disabled;
            else
                return (State)_stateMachine.GetStateID();
        }

        public virtual void Tare()
        {
        }

        public virtual Vector2 GetCoP()
        {
            Debug.LogWarning("GetCoP isn't defined. Please create an override!");
            return Vector2.zero;
        }

        public virtual Vector2 GetRealCoP()
        {
            Debug.LogWarning("GetRealCoP isn't defined. Please create an override!");
            return Vector2.zero;
        }

        public virtual Vector2 GetFlexibleModeCoP()
        {
            Debug.LogWarning("GetFlexibleModeCoP isn't defined. Please create an override!");
            return Vector2.zero;
        }

        public virtual Vector2 GetOldFlexibleModeCoP()
        {
            Debug.LogWarning("GetOldFlexibleModeCoP isn't defined. Please create an override!");
            return Vector2.zero;
        }

        public virtual float GetWeight()
        {
            Debug.LogWarning("GetWeight isn't defined. Please create an override!");
            GetState();
            return 0f;
        }


        public virtual Vector2 RealCoP(Vector2 relativeCoP)
        {
            return _platformModelSettings.ConvertCoP(relativeCoP);
        }


        public virtual Vector2 RelativeCoP(Vector2 realCoP)
        {
            return _platformModelSettings.ConvertCoPInverted(realCoP);
        }


        public virtual Vector2 GetSize()
        {
            return _platformModelSettings.GetSize();
        }

        /// <summary>
        /// Asks QuitAllowed in non-silent mode; the base version always allows quitting.
        /// </summary>
        public bool WantsToQuit()
        {
            return QuitAllowed(false);
        }

        public virtual void ForcedClosure()
        { }

        public virtual bool QuitAllowed(bool silentMode = false)
        {
            return true;
        }

        public void CloseDevice()
        {
        }
    }
}
