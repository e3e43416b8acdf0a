// Stand-in for the Unity engine: coroutines (Coroutine, the yield instructions) and the scheduler that resumes them.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Base class of the values a coroutine may yield.</summary>
    public partial class YieldInstruction
    {
    }

    /// <summary>A running coroutine; yielding it waits until it ends.</summary>
    public sealed partial class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        /// <summary>Nested enumerators being run; the top one is resumed.</summary>
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal object m_Wait;
        internal int m_ResumeFrame;
        internal float m_ResumeTime;
        internal bool m_Done;

        internal Coroutine()
        {
        }
    }

    /// <summary>Waits the given scaled time (Time.time).</summary>
    public sealed partial class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    /// <summary>Waits until the end of the frame (after LateUpdate).</summary>
    public sealed partial class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>A yield instruction that waits while keepWaiting is true.</summary>
    public abstract partial class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public virtual void Reset()
        {
        }
    }

    /// <summary>Waits the given time (Time.realtimeSinceStartupAsDouble).</summary>
    public partial class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private double m_WaitUntil = -1.0;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntil < 0.0)
                {
                    m_WaitUntil = Time.realtimeSinceStartupAsDouble + waitTime;
                }
                bool wait = Time.realtimeSinceStartupAsDouble < m_WaitUntil;
                if (!wait)
                {
                    m_WaitUntil = -1.0;
                }
                return wait;
            }
        }
    }

    /// <summary>An asynchronous operation (scene loads); done at once here.</summary>
    public partial class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// isDone is fixed at true and there is no progress, completed event or
        /// allowSceneActivation, so a yielded operation resumes on the next Update phase; in Unity,
        /// isDone turns true only once the load or other operation has finished.
        /// </summary>
        public bool isDone { get; } = true;
    }

    /// <summary>Runs the coroutines of the scene's behaviours.</summary>
    internal static class Coroutines
    {
        private enum Phase
        {
            Update,
            EndOfFrame
        }

        private static readonly List<Coroutine> s_Running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine { m_Owner = owner };
            c.m_Stack.Push(routine);
            s_Running.Add(c);
            Advance(c);
            return c;
        }

        internal static void Stop(Coroutine c)
        {
            c.m_Done = true;
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in s_Running)
            {
                if (ReferenceEquals(c.m_Owner, owner))
                {
                    c.m_Done = true;
                }
            }
        }

        /// <summary>Stops the coroutines of every behaviour of a deactivated or destroyed object.</summary>
        internal static void StopAll(GameObject go)
        {
            foreach (Coroutine c in s_Running)
            {
                if (ReferenceEquals(c.m_Owner.m_GameObject, go))
                {
                    c.m_Done = true;
                }
            }
        }

        internal static void Clear() => s_Running.Clear();

        /// <summary>Resumes the coroutines waiting on a frame, a time or a condition (after Update).</summary>
        internal static void RunUpdatePhase() => RunPhase(Phase.Update);

        internal static void RunEndOfFramePhase()
        {
            RunPhase(Phase.EndOfFrame);
            s_Running.RemoveAll(c => c.m_Done);
        }

        private static void RunPhase(Phase phase)
        {
            int count = s_Running.Count;
            for (int i = 0; i < count; i++)
            {
                Coroutine c = s_Running[i];
                if (c.m_Done)
                {
                    continue;
                }
                if (c.m_Owner == null)
                {
                    c.m_Done = true;
                    continue;
                }
                if (Ready(c, phase))
                {
                    c.m_Wait = null;
                    Advance(c);
                }
            }
        }

        private static bool Ready(Coroutine c, Phase phase)
        {
            switch (c.m_Wait)
            {
                case WaitForEndOfFrame:
                    // Resumes in the pass that follows LateUpdate, and no rendering takes place;
                    // in Unity, these coroutines resume only after the cameras and GUI have
                    // rendered the frame.
                    return phase == Phase.EndOfFrame;
                case WaitForSeconds:
                    return phase == Phase.Update && Time.time >= c.m_ResumeTime;
                case Coroutine inner:
                    return phase == Phase.Update && inner.m_Done;
                case CustomYieldInstruction custom:
                    return phase == Phase.Update && !custom.keepWaiting;
                case AsyncOperation op:
                    return phase == Phase.Update && op.isDone;
                default:
                    return phase == Phase.Update && Time.frameCount >= c.m_ResumeFrame;
            }
        }

        /// <summary>Runs the coroutine until its next wait (nested enumerators run at once).</summary>
        private static void Advance(Coroutine c)
        {
            while (!c.m_Done)
            {
                IEnumerator top = c.m_Stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, c.m_Owner);
                    c.m_Done = true;
                    return;
                }
                if (c.m_Done)
                {
                    return;
                }
                if (!more)
                {
                    c.m_Stack.Pop();
                    if (c.m_Stack.Count == 0)
                    {
                        c.m_Done = true;
                        return;
                    }
                    continue;
                }
                object current = top.Current;
                switch (current)
                {
                    case CustomYieldInstruction custom:
                        if (!custom.keepWaiting)
                        {
                            continue;
                        }
                        c.m_Wait = custom;
                        return;
                    case IEnumerator nested:
                        c.m_Stack.Push(nested);
                        continue;
                    case Coroutine inner:
                        if (inner.m_Done)
                        {
                            continue;
                        }
                        c.m_Wait = inner;
                        return;
                    case WaitForSeconds seconds:
                        c.m_Wait = seconds;
                        c.m_ResumeTime = Time.time + seconds.m_Seconds;
                        return;
                    case WaitForEndOfFrame:
                    case AsyncOperation:
                        c.m_Wait = current;
                        return;
                    default:
                        c.m_Wait = null;
                        c.m_ResumeFrame = Time.frameCount + 1;
                        return;
                }
            }
        }
    }
}
