// Stand-in for the SteamVR plug-in's input system: SteamVR_Input_Sources, SteamVR_Input and the
// actions (Boolean, Single, Vibration). There is no controller here: the host or a test sets the
// button states (a stand-in setter); down/up edges are computed per frame. Analog inputs read 0 and
// vibrations do nothing.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Valve.VR
{
    /// <summary>Where an input comes from.</summary>
    public enum SteamVR_Input_Sources
    {
        Any = 0,
        LeftHand = 1,
        RightHand = 2
    }

    /// <summary>The actions, by path ("/actions/default/in/GrabGrip"), and their current states.</summary>
    public static partial class SteamVR_Input
    {
        private static readonly Dictionary<string, SteamVR_Action> s_Actions = new Dictionary<string, SteamVR_Action>();

        /// <summary>
        /// States by action path and source. Action objects only hold their path, so copies of an
        /// action (as made by Instantiate) share the state.
        /// </summary>
        private static readonly Dictionary<(string path, SteamVR_Input_Sources source), object> s_States = new Dictionary<(string, SteamVR_Input_Sources), object>();

        /// <summary>The action of that path (made on first request; one object per path).</summary>
        public static T GetActionFromPath<T>(string path) where T : SteamVR_Action, new()
        {
            if (!s_Actions.TryGetValue(path, out SteamVR_Action action))
            {
                action = new T();
                action.actionPath = path;
                s_Actions[path] = action;
            }
            return (T)action;
        }

        internal static TState State<TState>(string path, SteamVR_Input_Sources source) where TState : class, new()
        {
            if (!s_States.TryGetValue((path, source), out object state))
            {
                state = new TState();
                s_States[(path, source)] = state;
            }
            return (TState)state;
        }

        /// <summary>The sources that have a state for the path (for reads with Any).</summary>
        internal static IEnumerable<SteamVR_Input_Sources> SourcesOf(string path)
        {
            foreach ((string p, SteamVR_Input_Sources source) in s_States.Keys)
            {
                if (p == path)
                {
                    yield return source;
                }
            }
        }
    }

    /// <summary>Base of the actions: a path in the action manifest.</summary>
    [Serializable]
    public abstract partial class SteamVR_Action
    {
        [SerializeField]
        internal string actionPath;
    }

    /// <summary>A button.</summary>
    [Serializable]
    public partial class SteamVR_Action_Boolean : SteamVR_Action
    {
        /// <summary>Host state, latched once per frame into the state seen by the game.</summary>
        internal sealed class BooleanState
        {
            public bool set;
            public bool current;
            public bool previous;
            public int frame = -1;

            public void Latch()
            {
                if (frame != Time.frameCount)
                {
                    previous = current;
                    current = set;
                    frame = Time.frameCount;
                }
            }
        }

        private bool Read(SteamVR_Input_Sources inputSource, Func<BooleanState, bool> test)
        {
            if (inputSource != SteamVR_Input_Sources.Any)
            {
                BooleanState state = SteamVR_Input.State<BooleanState>(actionPath, inputSource);
                state.Latch();
                return test(state);
            }
            bool any = false;
            foreach (SteamVR_Input_Sources source in new List<SteamVR_Input_Sources>(SteamVR_Input.SourcesOf(actionPath)))
            {
                any |= source != SteamVR_Input_Sources.Any && Read(source, test);
            }
            return any;
        }

        public bool GetState(SteamVR_Input_Sources inputSource) => Read(inputSource, s => s.current);

        /// <summary>True in the frame the button went down.</summary>
        public bool GetStateDown(SteamVR_Input_Sources inputSource) => Read(inputSource, s => s.current && !s.previous);

        /// <summary>True in the frame the button went up.</summary>
        public bool GetStateUp(SteamVR_Input_Sources inputSource) => Read(inputSource, s => !s.current && s.previous);

        /// <summary>Stand-in: the host or a test presses (true) or releases the button; the game sees it from the next read in a new frame.</summary>
        public void SetState(SteamVR_Input_Sources inputSource, bool state) => SteamVR_Input.State<BooleanState>(actionPath, inputSource).set = state;
    }

    /// <summary>A one-axis analog input (0..1 for a trigger or grip); no controller is here, so it reads 0.</summary>
    [Serializable]
    public partial class SteamVR_Action_Single : SteamVR_Action
    {
        public float GetAxis(SteamVR_Input_Sources inputSource) => 0f;
    }

    /// <summary>A haptic output: nothing vibrates.</summary>
    [Serializable]
    public partial class SteamVR_Action_Vibration : SteamVR_Action
    {
        public void Execute(float secondsFromNow, float durationSeconds, float frequency, float amplitude, SteamVR_Input_Sources inputSource)
        {
        }
    }
}
