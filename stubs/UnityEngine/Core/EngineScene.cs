// Stand-in for the Unity engine: the scene's bookkeeping (objects, behaviours and their message
// methods, activation, AddComponent, Destroy) and the player loop that EngineHost.Step runs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>Per-behaviour loop state and the message methods bound to the instance.</summary>
    internal sealed class BehaviourState
    {
        public bool Awoken;
        public bool Started;
        public bool EnableCalled;
        public bool Registered;
        public Action Awake;
        public Action OnEnable;
        public Func<IEnumerator> StartRoutine;
        public Action Start;
        public Action Update;
        public Action FixedUpdate;
        public Action LateUpdate;
        public Action OnDisable;
        public Action OnDestroy;
        public Action OnApplicationQuit;
    }

    /// <summary>The scene's objects and the player loop.</summary>
    internal static class EngineScene
    {
        /// <summary>Set while Resources builds templates: objects made then stay out of the scene.</summary>
        [ThreadStatic] internal static bool s_CreatingTemplate;

        private static readonly List<GameObject> s_Objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static readonly List<(Object obj, float time)> s_PendingDestroys = new List<(Object, float)>();
        private static readonly Dictionary<Type, MethodInfo[]> s_Messages = new Dictionary<Type, MethodInfo[]>();
        /// <summary>
        /// Only these nine messages are looked up and bound. Other messages that Unity sends, such
        /// as OnApplicationFocus, OnApplicationPause or OnGUI, are never called on a behaviour
        /// here.
        /// </summary>
        private static readonly string[] s_MessageNames =
        {
            "Awake", "OnEnable", "Start", "Update", "FixedUpdate", "LateUpdate", "OnDisable", "OnDestroy", "OnApplicationQuit"
        };
        private static bool s_QuitDelivered;

        internal static List<GameObject> Objects => s_Objects;

        internal static void Register(GameObject go)
        {
            s_Objects.Add(go);
        }

        /// <summary>Objects (components or GameObjects) of the type in the scene, in creation order.</summary>
        internal static IEnumerable<Object> EnumerateObjects(Type type, bool includeInactive)
        {
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                foreach (ScriptableObject so in ScriptableObject.s_Live)
                {
                    if (!so.m_Destroyed && type.IsInstanceOfType(so))
                    {
                        yield return so;
                    }
                }
                yield break;
            }
            int count = s_Objects.Count;
            for (int i = 0; i < count; i++)
            {
                GameObject go = s_Objects[i];
                if (go.m_Destroyed || !go.m_InScene || (!includeInactive && !go.activeInHierarchy))
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                    continue;
                }
                foreach (Component c in go.m_Components)
                {
                    if (type.IsInstanceOfType(c))
                    {
                        yield return c;
                    }
                }
            }
        }

        // ---- Message methods ----

        private static MethodInfo[] MessagesOf(Type type)
        {
            if (s_Messages.TryGetValue(type, out MethodInfo[] found))
            {
                return found;
            }
            MethodInfo[] methods = new MethodInfo[s_MessageNames.Length];
            for (int i = 0; i < s_MessageNames.Length; i++)
            {
                for (Type t = type; t is not null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    MethodInfo m = t.GetMethod(s_MessageNames[i],
                        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, Type.EmptyTypes, null);
                    if (m is not null && !m.ContainsGenericParameters)
                    {
                        methods[i] = m;
                        break;
                    }
                }
            }
            s_Messages[type] = methods;
            return methods;
        }

        private static Action Bind(MethodInfo m, object target)
        {
            if (m is null)
            {
                return null;
            }
            if (m.ReturnType == typeof(void))
            {
                return (Action)m.CreateDelegate(typeof(Action), target);
            }
            return () => m.Invoke(target, null);
        }

        private static BehaviourState CreateState(MonoBehaviour b)
        {
            MethodInfo[] m = MessagesOf(b.GetType());
            BehaviourState state = new BehaviourState
            {
                Awake = Bind(m[0], b),
                OnEnable = Bind(m[1], b),
                Update = Bind(m[3], b),
                FixedUpdate = Bind(m[4], b),
                LateUpdate = Bind(m[5], b),
                OnDisable = Bind(m[6], b),
                OnDestroy = Bind(m[7], b),
                OnApplicationQuit = Bind(m[8], b)
            };
            if (m[2] is not null)
            {
                if (typeof(IEnumerator).IsAssignableFrom(m[2].ReturnType))
                {
                    MethodInfo start = m[2];
                    state.StartRoutine = () => (IEnumerator)start.Invoke(b, null);
                }
                else
                {
                    state.Start = Bind(m[2], b);
                }
            }
            return state;
        }

        private static void Call(Action message, Object context)
        {
            if (message is null)
            {
                return;
            }
            try
            {
                message();
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, context);
            }
            catch (Exception e)
            {
                Debug.LogException(e, context);
            }
        }

        // ---- Components ----

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type is null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("AddComponent: '" + type + "' is not a component type that can be added.");
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                return ReplaceTransform(go, type);
            }
            foreach (RequireComponent require in type.GetCustomAttributes<RequireComponent>(true))
            {
                // Only the attribute's first required type is checked and added. Unity's
                // RequireComponent can name up to three types and adds each one that is missing.
                if (go.GetComponent(require.m_Type0) is null)
                {
                    AddComponent(go, require.m_Type0);
                }
            }
            // Nothing checks for [DisallowMultipleComponent], so a second component of such a type
            // is created and attached. Unity refuses to add the duplicate and returns null.
            Component c = (Component)Activator.CreateInstance(type, true);
            Attach(go, c);
            return c;
        }

        /// <summary>Attaches a new component; on an active scene object it gets Awake and OnEnable at once.</summary>
        internal static void Attach(GameObject go, Component c)
        {
            c.m_GameObject = go;
            go.m_Components.Add(c);
            if (c is MonoBehaviour b)
            {
                FieldSerializer.FillNulls(b);
                b.m_State = CreateState(b);
                if (go.m_InScene)
                {
                    b.m_State.Registered = true;
                    s_Behaviours.Add(b);
                    if (go.activeInHierarchy)
                    {
                        Wake(b);
                    }
                }
            }
        }

        /// <summary>Puts a Transform subclass (RectTransform) in place of the object's Transform, keeping hierarchy and pose.</summary>
        private static Component ReplaceTransform(GameObject go, Type type)
        {
            Transform old = go.m_Transform;
            if (type.IsInstanceOfType(old))
            {
                return old;
            }
            Transform t = (Transform)Activator.CreateInstance(type, true);
            t.m_GameObject = go;
            t.m_LocalPosition = old.m_LocalPosition;
            t.m_LocalRotation = old.m_LocalRotation;
            t.m_LocalScale = old.m_LocalScale;
            t.m_Parent = old.m_Parent;
            t.m_Children.AddRange(old.m_Children);
            foreach (Transform child in t.m_Children)
            {
                child.m_Parent = t;
            }
            if (t.m_Parent is not null)
            {
                List<Transform> siblings = t.m_Parent.m_Children;
                siblings[siblings.IndexOf(old)] = t;
            }
            go.m_Transform = t;
            go.m_Components[go.m_Components.IndexOf(old)] = t;
            old.m_Children.Clear();
            old.m_Parent = null;
            old.m_Destroyed = true;
            // Through the (overridable) setter, so that the subclass derives its own state from the pose.
            t.localPosition = old.m_LocalPosition;
            return t;
        }

        /// <summary>Awake (once) then OnEnable (when enabled) on a behaviour of an active object.</summary>
        private static void Wake(MonoBehaviour b)
        {
            BehaviourState s = b.m_State;
            if (!s.Awoken)
            {
                s.Awoken = true;
                Call(s.Awake, b);
            }
            if (b.m_Enabled && !s.EnableCalled && !b.m_Destroyed && b.m_GameObject.activeInHierarchy)
            {
                s.EnableCalled = true;
                Call(s.OnEnable, b);
            }
        }

        private static void Disable(MonoBehaviour b)
        {
            BehaviourState s = b.m_State;
            if (s.EnableCalled)
            {
                s.EnableCalled = false;
                Call(s.OnDisable, b);
            }
        }

        /// <summary>Brings an object that joined the scene (Instantiate) into the loop: register, then wake if active.</summary>
        internal static void EnterScene(GameObject root)
        {
            List<GameObject> tree = new List<GameObject>();
            CollectTree(root.m_Transform, tree);
            foreach (GameObject go in tree)
            {
                go.m_InScene = true;
                s_Objects.Add(go);
                foreach (Component c in go.m_Components)
                {
                    if (c is MonoBehaviour b && !b.m_State.Registered)
                    {
                        b.m_State.Registered = true;
                        s_Behaviours.Add(b);
                    }
                }
            }
            if (root.activeInHierarchy)
            {
                ActivationChanged(root, true);
            }
        }

        private static void CollectTree(Transform t, List<GameObject> tree)
        {
            tree.Add(t.m_GameObject);
            foreach (Transform child in t.m_Children)
            {
                CollectTree(child, tree);
            }
        }

        /// <summary>The object's activeInHierarchy changed: OnEnable/OnDisable (and first Awake) over its active subtree.</summary>
        internal static void ActivationChanged(GameObject go, bool active)
        {
            if (!go.m_InScene)
            {
                return;
            }
            Component[] components = go.m_Components.ToArray();
            foreach (Component c in components)
            {
                if (c is MonoBehaviour b && !b.m_Destroyed && b.m_State is not null)
                {
                    if (active)
                    {
                        if (go.activeInHierarchy)
                        {
                            Wake(b);
                        }
                    }
                    else
                    {
                        Disable(b);
                    }
                }
            }
            if (!active)
            {
                Coroutines.StopAll(go);
            }
            Transform[] children = go.m_Transform.m_Children.ToArray();
            foreach (Transform child in children)
            {
                if (child.m_GameObject.m_ActiveSelf)
                {
                    ActivationChanged(child.m_GameObject, active);
                }
            }
        }

        // ---- Destroy ----

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            s_PendingDestroys.Add((obj, Time.time + Math.Max(0f, delay)));
        }

        /// <summary>Destroys an object now: OnDisable and OnDestroy on its behaviours (children first), then it is gone.</summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed)
            {
                return;
            }
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go, true);
                    break;
                case Transform t:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    DestroyComponent(c);
                    break;
                case ScriptableObject so:
                    so.m_Destroyed = true;
                    ScriptableObject.s_Live.Remove(so);
                    break;
                default:
                    obj.m_Destroyed = true;
                    break;
            }
        }

        private static void DestroyGameObject(GameObject go, bool detach)
        {
            if (go.m_Destroyed)
            {
                return;
            }
            if (go.m_InScene && go.activeInHierarchy)
            {
                // OnDisable over the tree first, as a deactivation would.
                ActivationChanged(go, false);
            }
            Transform[] children = go.m_Transform.m_Children.ToArray();
            foreach (Transform child in children)
            {
                DestroyGameObject(child.m_GameObject, false);
            }
            Component[] components = go.m_Components.ToArray();
            foreach (Component c in components)
            {
                if (c is MonoBehaviour b && b.m_State is not null && b.m_State.Awoken && !b.m_Destroyed)
                {
                    Call(b.m_State.OnDestroy, b);
                }
                c.m_Destroyed = true;
            }
            if (detach && go.m_Transform.m_Parent is not null)
            {
                go.m_Transform.m_Parent.m_Children.Remove(go.m_Transform);
            }
            go.m_Destroyed = true;
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour b && b.m_State is not null)
            {
                if (c.m_GameObject.activeInHierarchy)
                {
                    Disable(b);
                }
                Coroutines.StopAll(b);
                if (b.m_State.Awoken)
                {
                    Call(b.m_State.OnDestroy, b);
                }
            }
            c.m_GameObject?.m_Components.Remove(c);
            c.m_Destroyed = true;
        }

        // ---- The loop ----

        /// <summary>Start for every enabled behaviour of an active object that has not started yet.</summary>
        private static void RunStarts()
        {
            for (int i = 0; i < s_Behaviours.Count; i++)
            {
                MonoBehaviour b = s_Behaviours[i];
                if (!b.m_State.Started && !b.m_Destroyed && b.isActiveAndEnabled)
                {
                    StartBehaviour(b);
                }
            }
        }

        private static void StartBehaviour(MonoBehaviour b)
        {
            BehaviourState s = b.m_State;
            s.Started = true;
            if (s.StartRoutine is not null)
            {
                IEnumerator routine = null;
                try
                {
                    routine = s.StartRoutine();
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e, b);
                }
                if (routine is not null)
                {
                    b.StartCoroutine(routine);
                }
            }
            else
            {
                Call(s.Start, b);
            }
        }

        private static void RunMessage(Func<BehaviourState, Action> pick)
        {
            int count = s_Behaviours.Count;
            for (int i = 0; i < count; i++)
            {
                MonoBehaviour b = s_Behaviours[i];
                Action message = pick(b.m_State);
                if (message is null || b.m_Destroyed || !b.isActiveAndEnabled)
                {
                    continue;
                }
                if (!b.m_State.Started)
                {
                    StartBehaviour(b);
                }
                Call(message, b);
            }
        }

        private static readonly Func<BehaviourState, Action> s_PickUpdate = s => s.Update;
        private static readonly Func<BehaviourState, Action> s_PickFixedUpdate = s => s.FixedUpdate;
        private static readonly Func<BehaviourState, Action> s_PickLateUpdate = s => s.LateUpdate;

        /// <summary>One frame of the player loop.</summary>
        internal static void Frame(float deltaTime)
        {
            Time.BeginFrame(deltaTime);
            EngineSynchronizationContext.Instance.RunPosted();
            RunStarts();
            while (Time.NextFixedStep())
            {
                RunMessage(s_PickFixedUpdate);
                EngineHost.RaisePhysicsStep();
            }
            Time.EndFixedSteps();
            RunMessage(s_PickUpdate);
            Coroutines.RunUpdatePhase();
            RunMessage(s_PickLateUpdate);
            Coroutines.RunEndOfFramePhase();
            RunDestroys();
            Input.EndFrame();
            if (Application.s_QuitPending && !s_QuitDelivered)
            {
                s_QuitDelivered = true;
                DeliverQuit();
            }
            Compact();
        }

        private static void RunDestroys()
        {
            if (s_PendingDestroys.Count == 0)
            {
                return;
            }
            float now = Time.time;
            List<Object> due = new List<Object>();
            for (int i = s_PendingDestroys.Count - 1; i >= 0; i--)
            {
                if (s_PendingDestroys[i].time <= now)
                {
                    due.Add(s_PendingDestroys[i].obj);
                    s_PendingDestroys.RemoveAt(i);
                }
            }
            for (int i = due.Count - 1; i >= 0; i--)
            {
                if (!due[i].m_Destroyed)
                {
                    DestroyNow(due[i]);
                }
            }
        }

        /// <summary>
        /// Only OnApplicationQuit is called here. Nothing is disabled or destroyed, and later Step
        /// calls keep running frames. In Unity, after OnApplicationQuit, the player disables and
        /// destroys the scene's objects (OnDisable, OnDestroy) and stops.
        /// </summary>
        private static void DeliverQuit()
        {
            MonoBehaviour[] all = s_Behaviours.ToArray();
            foreach (MonoBehaviour b in all)
            {
                if (!b.m_Destroyed)
                {
                    Call(b.m_State.OnApplicationQuit, b);
                }
            }
        }

        private static void Compact()
        {
            s_Objects.RemoveAll(go => go.m_Destroyed);
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
        }

        internal static bool QuitDelivered => s_QuitDelivered;

        /// <summary>Destroys every object at once (OnDisable/OnDestroy still called) and clears the loop's state.</summary>
        internal static void Reset()
        {
            foreach (GameObject go in s_Objects.ToArray())
            {
                if (!go.m_Destroyed && go.m_Transform.m_Parent is null)
                {
                    DestroyGameObject(go, true);
                }
            }
            foreach (GameObject go in s_Objects)
            {
                go.m_Destroyed = true;
            }
            s_Objects.Clear();
            s_Behaviours.Clear();
            s_PendingDestroys.Clear();
            Coroutines.Clear();
            s_QuitDelivered = false;
        }
    }
}
