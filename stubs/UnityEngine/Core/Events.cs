// Stand-in for the Unity engine: UnityEngine.Events (UnityEvent and UnityAction, arities 0 to 2).
// An event calls its persistent calls (set in the editor, serialized with the event: in an asset,
// see Resources.cs), then its run-time listeners.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>Base of the events: the persistent calls, then a list of run-time listeners, called in the order added.</summary>
    [Serializable]
    public abstract partial class UnityEventBase
    {
        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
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

        /// <summary>Calls the persistent calls, in their order.</summary>
        protected void InvokePersistentCalls()
        {
            foreach (PersistentCall call in m_PersistentCalls)
            {
                call.Invoke();
            }
        }

        /// <summary>Removes the run-time listeners (the persistent calls stay).</summary>
        public void RemoveAllListeners() => m_Listeners.Clear();
    }

    /// <summary>
    /// A call set in the editor: the method named m_MethodName of m_Target (the component or object
    /// referenced), without parameter or with one float parameter that gets the constant argument.
    /// </summary>
    [Serializable]
    public partial class PersistentCall
    {
        [SerializeField] private Object m_Target = null;
        [SerializeField] private string m_MethodName = "";
        [SerializeField] private float m_FloatArgument = 0f;

        internal void Invoke()
        {
            foreach (MethodInfo method in m_Target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                ParameterInfo[] parameters = method.GetParameters();
                if (method.Name == m_MethodName && (parameters.Length == 0 || parameters.Length == 1 && parameters[0].ParameterType == typeof(float)))
                {
                    method.Invoke(m_Target, BindingFlags.DoNotWrapExceptions, null, parameters.Length == 0 ? null : new object[] { m_FloatArgument }, null);
                    return;
                }
            }
            Debug.LogError("UnityEvent: " + m_Target.GetType().Name + " has no method " + m_MethodName + " that a persistent call can invoke.");
        }
    }

    /// <summary>An event without argument.</summary>
    [Serializable]
    public partial class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);

        public void RemoveListener(UnityAction call) => Remove(call);

        public void Invoke()
        {
            Delegate[] listeners = Snapshot();
            InvokePersistentCalls();
            foreach (Delegate d in listeners)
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
            Delegate[] listeners = Snapshot();
            InvokePersistentCalls();
            foreach (Delegate d in listeners)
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

        public void Invoke(T0 arg0, T1 arg1)
        {
            Delegate[] listeners = Snapshot();
            InvokePersistentCalls();
            foreach (Delegate d in listeners)
            {
                ((UnityAction<T0, T1>)d)(arg0, arg1);
            }
        }
    }
}
