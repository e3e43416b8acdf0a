// Stand-in for the Unity engine: UnityEngine.MonoBehaviour (message methods called by the player loop, coroutines).
using System;
using System.Collections;

namespace UnityEngine
{
    /// <summary>Base class of the scripts: the player loop calls its Awake/Start/Update... methods.</summary>
    public partial class MonoBehaviour : Behaviour
    {
        /// <summary>The loop's per-instance state (started, message delegates).</summary>
        [NonSerialized] internal BehaviourState m_State;

        /// <summary>Starts a coroutine; it runs at once up to its first yield.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine is null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (m_GameObject is null || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine is not null)
            {
                Coroutines.Stop(routine);
            }
        }

        public void StopAllCoroutines() => Coroutines.StopAll(this);
    }
}
