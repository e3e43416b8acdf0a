// Stand-in for the Unity engine's player: the host API that a console program or a test uses to
// start the program and run the player loop (see stubs/UnityEngine/Core/EngineScene.cs for a frame).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// What the engine's player does: calls the start-up methods, runs frames, resets between tests.
    /// A frame: posts of the main-thread SynchronizationContext; Start of new behaviours; FixedUpdate
    /// (per Time.fixedDeltaTime step); Update; coroutines; LateUpdate; WaitForEndOfFrame coroutines;
    /// pending Destroy calls; Input's down/up edges cleared; OnApplicationQuit after Application.Quit().
    /// </summary>
    public static class EngineHost
    {
        /// <summary>Raised after each FixedUpdate pass (for the physics stand-in).</summary>
        internal static event Action PhysicsStep;

        internal static void RaisePhysicsStep() => PhysicsStep?.Invoke();

        /// <summary>True once Application.Quit() was called and OnApplicationQuit delivered.</summary>
        public static bool QuitRequested => EngineScene.QuitDelivered;

        /// <summary>Calls the static methods marked [RuntimeInitializeOnLoadMethod], by load type, then the scene-loaded event.</summary>
        public static void RunStartupMethods(params Assembly[] assemblies)
        {
            EngineSynchronizationContext.Install();
            List<(RuntimeInitializeLoadType type, MethodInfo method)> methods = new List<(RuntimeInitializeLoadType, MethodInfo)>();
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
                        RuntimeInitializeOnLoadMethodAttribute attribute = method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                        if (attribute is not null && method.GetParameters().Length == 0 && !method.ContainsGenericParameters)
                        {
                            methods.Add((attribute.loadType, method));
                        }
                    }
                }
            }
            RuntimeInitializeLoadType[] order =
            {
                RuntimeInitializeLoadType.SubsystemRegistration,
                RuntimeInitializeLoadType.AfterAssembliesLoaded,
                RuntimeInitializeLoadType.BeforeSplashScreen,
                RuntimeInitializeLoadType.BeforeSceneLoad,
                RuntimeInitializeLoadType.AfterSceneLoad
            };
            foreach (RuntimeInitializeLoadType loadType in order)
            {
                if (loadType == RuntimeInitializeLoadType.AfterSceneLoad)
                {
                    SceneManagement.SceneManager.RaiseSceneLoaded();
                }
                foreach ((RuntimeInitializeLoadType type, MethodInfo method) in methods)
                {
                    if (type != loadType)
                    {
                        continue;
                    }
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
        }

        /// <summary>Runs one frame of <paramref name="deltaTime"/> seconds (scaled by Time.timeScale).</summary>
        public static void Step(float deltaTime = 1f / 90f)
        {
            EngineSynchronizationContext.Install();
            EngineScene.Frame(deltaTime);
        }

        /// <summary>Runs frames until Application.Quit() (or <paramref name="maxFrames"/>); realTime waits for the wall clock between frames.</summary>
        public static void Run(bool realTime = true, int maxFrames = -1, float deltaTime = 1f / 90f)
        {
            EngineSynchronizationContext.Install();
            Stopwatch clock = Stopwatch.StartNew();
            double next = 0.0;
            for (int frame = 0; (maxFrames < 0 || frame < maxFrames) && !QuitRequested; frame++)
            {
                EngineScene.Frame(deltaTime);
                if (realTime)
                {
                    next += deltaTime;
                    double wait = next - clock.Elapsed.TotalSeconds;
                    if (wait > 0)
                    {
                        Thread.Sleep(TimeSpan.FromSeconds(wait));
                    }
                    else if (wait < -1.0)
                    {
                        // Far behind (a pause in a debugger): do not try to catch up.
                        next = clock.Elapsed.TotalSeconds;
                    }
                }
            }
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
            SceneManagement.SceneManager.Reset();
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
