// Stand-in for the Unity engine's player: the host API that a console program or a test uses to
// start the program and run the player loop (see stubs/UnityEngine/Core/EngineScene.cs for a frame).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// What the engine's player does: calls the start-up methods, runs frames, resets between tests.
    /// A frame: posts of the main-thread SynchronizationContext; Start of new behaviours; FixedUpdate
    /// (per Time.fixedDeltaTime step); Update; coroutines; LateUpdate; WaitForEndOfFrame coroutines;
    /// pending Destroy calls; Input's down edges cleared; OnApplicationQuit after Application.Quit().
    /// </summary>
    public static class EngineHost
    {
        /// <summary>Raised after each FixedUpdate pass (for the physics stand-in).</summary>
        internal static event Action PhysicsStep;

        internal static void RaisePhysicsStep() => PhysicsStep?.Invoke();

        /// <summary>True once Application.Quit() was called and OnApplicationQuit delivered.</summary>
        public static bool QuitRequested => EngineScene.QuitDelivered;

        /// <summary>Calls the static methods marked [RuntimeInitializeOnLoadMethod] (they run after the scene loads).</summary>
        public static void RunStartupMethods(params Assembly[] assemblies)
        {
            EngineSynchronizationContext.Install();
            List<MethodInfo> methods = new List<MethodInfo>();
            foreach (Assembly assembly in assemblies)
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t is not null).ToArray();
                }
                foreach (Type type in types)
                {
                    foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (method.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute)) && method.GetParameters().Length == 0 && !method.ContainsGenericParameters)
                        {
                            methods.Add(method);
                        }
                    }
                }
            }
            foreach (MethodInfo method in methods)
            {
                try
                {
                    method.Invoke(null, null);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                }
            }
        }

        /// <summary>Runs one frame of <paramref name="deltaTime"/> seconds.</summary>
        public static void Step(float deltaTime = 1f / 90f)
        {
            EngineSynchronizationContext.Install();
            EngineScene.Frame(deltaTime);
        }

        /// <summary>Destroys every object at once and clears Time, Input, the quit state and the Resources cache.</summary>
        public static void Reset()
        {
            EngineSynchronizationContext.Install();
            EngineScene.Reset();
            EngineSynchronizationContext.Instance.Clear();
            ScriptableObject.s_Live.Clear();
            Time.Reset();
            Input.Reset();
            Application.Reset();
            Resources.ClearCache();
        }
    }

    /// <summary>The main-thread SynchronizationContext: posted callbacks (await continuations) run at the start of a frame.</summary>
    internal sealed class EngineSynchronizationContext : SynchronizationContext
    {
        internal static readonly EngineSynchronizationContext Instance = new EngineSynchronizationContext();

        private readonly object m_Lock = new object();
        private List<(SendOrPostCallback callback, object state)> m_Posted = new List<(SendOrPostCallback, object)>();
        private List<(SendOrPostCallback callback, object state)> m_Running = new List<(SendOrPostCallback, object)>();
        private int m_MainThread = -1;

        /// <summary>Makes the calling thread the main thread and installs the context on it.</summary>
        internal static void Install()
        {
            Instance.m_MainThread = Environment.CurrentManagedThreadId;
            if (Current != Instance)
            {
                SetSynchronizationContext(Instance);
            }
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (m_Lock)
            {
                m_Posted.Add((d, state));
            }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Environment.CurrentManagedThreadId == m_MainThread)
            {
                d(state);
                return;
            }
            using ManualResetEventSlim done = new ManualResetEventSlim();
            Post(s =>
            {
                try
                {
                    d(s);
                }
                finally
                {
                    done.Set();
                }
            }, state);
            done.Wait();
        }

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs what was posted before this call (posts made meanwhile wait for the next frame).</summary>
        internal void RunPosted()
        {
            lock (m_Lock)
            {
                (m_Posted, m_Running) = (m_Running, m_Posted);
            }
            foreach ((SendOrPostCallback callback, object state) in m_Running)
            {
                try
                {
                    callback(state);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            m_Running.Clear();
        }

        internal void Clear()
        {
            lock (m_Lock)
            {
                m_Posted.Clear();
            }
        }
    }
}
