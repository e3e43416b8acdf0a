// Stand-in for the Unity engine: UnityEngine.Events (UnityEvent and UnityAction, arities 0 to 2).
// Only run-time listeners exist here (no listeners set in the editor).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>Base of the events: a list of run-time listeners, called in the order added.</summary>
    [Serializable]
    public abstract partial class UnityEventBase
    {
        [NonSerialized] private readonly List<Delegate> m_Listeners = new List<Delegate>();

        protected void Add(Delegate listener)
        {
            if (listener is not null)
            {
                m_Listeners.Add(listener);
            }
        }

        protected void Remove(Delegate listener)
        {
            int index = m_Listeners.IndexOf(listener);
            if (index >= 0)
            {
                m_Listeners.RemoveAt(index);
            }
        }

        /// <summary>The listeners as they are when Invoke starts (changes during it apply to the next call).</summary>
        protected Delegate[] Snapshot() => m_Listeners.Count == 0 ? Array.Empty<Delegate>() : m_Listeners.ToArray();

        public void RemoveAllListeners() => m_Listeners.Clear();
    }

    /// <summary>An event without argument.</summary>
    [Serializable]
    public partial class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);

        public void RemoveListener(UnityAction call) => Remove(call);

        public void Invoke()
        {
            foreach (Delegate d in Snapshot())
            {
                ((UnityAction)d)();
            }
        }
    }

    /// <summary>An event with one argument.</summary>
    [Serializable]
    public partial class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);

        public void RemoveListener(UnityAction<T0> call) => Remove(call);

        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in Snapshot())
            {
                ((UnityAction<T0>)d)(arg0);
            }
        }
    }

    /// <summary>An event with two arguments.</summary>
    [Serializable]
    public partial class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);

        public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (Delegate d in Snapshot())
            {
                ((UnityAction<T0, T1>)d)(arg0, arg1);
            }
        }
    }
}
