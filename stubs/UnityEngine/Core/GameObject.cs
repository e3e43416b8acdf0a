// Stand-in for the Unity engine: UnityEngine.GameObject (components, activation, tags, Find).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>An object of the scene: a Transform plus components.</summary>
    public partial class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> m_Components = new List<Component>();
        [NonSerialized] internal Transform m_Transform;
        [NonSerialized] internal bool m_ActiveSelf = true;
        /// <summary>False for Resources templates: not in the scene until instantiated.</summary>
        [NonSerialized] internal bool m_InScene;
        [NonSerialized] internal string m_Tag = "Untagged";
        [NonSerialized] internal int m_Layer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, EngineScene.s_CreatingTemplate ? false : true)
        {
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        internal GameObject(string name, bool inScene)
        {
            m_Name = name;
            m_InScene = inScene;
            m_Transform = new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            if (inScene)
            {
                EngineScene.Register(this);
            }
        }

        public Transform transform => m_Transform;

        public GameObject gameObject => this;

        public bool activeSelf => m_ActiveSelf;

        /// <summary>Active itself and all its parents, and part of the scene.</summary>
        public bool activeInHierarchy => m_InScene && !m_Destroyed && ActiveInTree;

        /// <summary>Active itself and all its parents (scene membership not checked).</summary>
        internal bool ActiveInTree
        {
            get
            {
                for (Transform t = m_Transform; t is not null; t = t.m_Parent)
                {
                    if (!t.m_GameObject.m_ActiveSelf)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public string tag
        {
            get => m_Tag;
            // Any tag string is accepted here, and null or empty becomes "Untagged"; Unity throws
            // when the tag is not defined in the project's tag list.
            set => m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value;
        }

        public int layer
        {
            get => m_Layer;
            // Any int is stored here with no range check; Unity accepts only layers 0 to 31 and
            // logs an error otherwise.
            set => m_Layer = value;
        }

        public bool CompareTag(string tag) => m_Tag == tag;

        /// <summary>Activates or deactivates the object, calling OnEnable/OnDisable (and first Awake) in its tree.</summary>
        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            m_ActiveSelf = value;
            bool isActive = activeInHierarchy;
            if (wasActive != isActive)
            {
                EngineScene.ActivationChanged(this, isActive);
            }
        }

        // ---- Components ----

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType) => EngineScene.AddComponent(this, componentType);

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
            {
                if (c is T t)
                {
                    return t;
                }
            }
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (Component c in m_Components)
            {
                for (Type t = c.GetType(); t is not null; t = t.BaseType)
                {
                    if (t.Name == type || t.FullName == type)
                    {
                        return c;
                    }
                }
            }
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component is not null;
        }

        public T[] GetComponents<T>()
        {
            List<T> result = new List<T>();
            GetComponents(result);
            return result.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component c in m_Components)
            {
                if (c is T t)
                {
                    results.Add(t);
                }
            }
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            Component c = GetComponentInChildren(typeof(T), includeInactive);
            return c is T t ? t : default;
        }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !ActiveInTree)
            {
                return null;
            }
            return FindInChildren(m_Transform, type, includeInactive);
        }

        private static Component FindInChildren(Transform t, Type type, bool includeInactive)
        {
            GameObject go = t.m_GameObject;
            if (!includeInactive && !go.m_ActiveSelf)
            {
                return null;
            }
            Component own = go.GetComponent(type);
            if (own is not null)
            {
                return own;
            }
            foreach (Transform child in t.m_Children)
            {
                Component found = FindInChildren(child, type, includeInactive);
                if (found is not null)
                {
                    return found;
                }
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> result = new List<T>();
            GetComponentsInChildren(includeInactive, result);
            return result.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            if (!includeInactive && !ActiveInTree)
            {
                return;
            }
            CollectInChildren(m_Transform, includeInactive, results);
        }

        private static void CollectInChildren<T>(Transform t, bool includeInactive, List<T> results)
        {
            GameObject go = t.m_GameObject;
            if (!includeInactive && !go.m_ActiveSelf)
            {
                return;
            }
            foreach (Component c in go.m_Components)
            {
                if (c is T typed)
                {
                    results.Add(typed);
                }
            }
            foreach (Transform child in t.m_Children)
            {
                CollectInChildren(child, includeInactive, results);
            }
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive)
        {
            Component c = GetComponentInParent(typeof(T), includeInactive);
            return c is T t ? t : default;
        }

        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            for (Transform t = m_Transform; t is not null; t = t.m_Parent)
            {
                if (!includeInactive && !t.m_GameObject.ActiveInTree)
                {
                    continue;
                }
                Component c = t.m_GameObject.GetComponent(type);
                if (c is not null)
                {
                    return c;
                }
            }
            return null;
        }

        // ---- Find ----

        /// <summary>Finds an active object of the scene by name, or by path "A/B/C" from a root ("/A/B" anchors at a root).</summary>
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            if (name.Contains('/'))
            {
                bool anchored = name.StartsWith("/");
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string first = slash < 0 ? path : path.Substring(0, slash);
                string rest = slash < 0 ? null : path.Substring(slash + 1);
                foreach (GameObject go in EngineScene.Objects)
                {
                    if (go.m_Name != first || !go.activeInHierarchy || (anchored && go.m_Transform.m_Parent is not null))
                    {
                        continue;
                    }
                    Transform found = rest is null ? go.m_Transform : go.m_Transform.Find(rest);
                    if (found is not null && found.m_GameObject.activeInHierarchy)
                    {
                        return found.m_GameObject;
                    }
                }
                return null;
            }
            foreach (GameObject go in EngineScene.Objects)
            {
                if (go.m_Name == name && go.activeInHierarchy)
                {
                    return go;
                }
            }
            return null;
        }
    }
}
