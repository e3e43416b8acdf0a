// Stand-in for the Unity engine: UnityEngine.Object, the base of every engine object
// (name, instance id, Unity's "destroyed equals null" comparison, Instantiate, Destroy, Find*).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Base class of all objects the engine knows.</summary>
    public partial class Object
    {
        private static int s_NextId;

        [NonSerialized] internal string m_Name;
        [NonSerialized] internal int m_InstanceId = NextInstanceId();
        [NonSerialized] internal bool m_Destroyed;

        /// <summary>The name of the object (for a component: the name of its GameObject).</summary>
        public string name
        {
            get
            {
                if (this is Component component && component.m_GameObject is not null)
                {
                    return component.m_GameObject.m_Name ?? "";
                }
                return m_Name ?? "";
            }
            set
            {
                if (this is Component component && component.m_GameObject is not null)
                {
                    component.m_GameObject.m_Name = value;
                    return;
                }
                m_Name = value;
            }
        }

        internal static int NextInstanceId() => System.Threading.Interlocked.Increment(ref s_NextId);

        public int GetInstanceID() => m_InstanceId;

        public override int GetHashCode() => m_InstanceId;

        public override bool Equals(object other)
        {
            if (other is Object o)
            {
                return this == o;
            }
            // A destroyed object equals null, as in the engine.
            return other is null && m_Destroyed;
        }

        public override string ToString() => name + " (" + GetType().FullName + ")";

        /// <summary>True when the reference is null or the object was destroyed.</summary>
        private static bool IsNullOrDestroyed(Object o) => o is null || o.m_Destroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNullOrDestroyed(x);
            bool yNull = IsNullOrDestroyed(y);
            if (xNull || yNull)
            {
                return xNull && yNull;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => !IsNullOrDestroyed(exists);

        // ---- Destroy ----

        /// <summary>Destroys the object at the end of the frame (or after <paramref name="t"/> seconds).</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (IsNullOrDestroyed(obj))
            {
                return;
            }
            EngineScene.ScheduleDestroy(obj, t);
        }

        /// <summary>Destroys the object at once.</summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
        {
            if (IsNullOrDestroyed(obj))
            {
                return;
            }
            EngineScene.DestroyNow(obj);
        }

        /// <summary>Nothing to do: no scene is ever unloaded here.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        // ---- Instantiate ----

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiation.Clone(original, null, false, null, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiation.Clone(original, parent, false, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiation.Clone(original, null, true, position, rotation);

        // ---- Find ----

        /// <summary>First component of the type on an active object of the scene.</summary>
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T), false);

        public static Object FindObjectOfType(Type type, bool includeInactive)
        {
            foreach (Object o in EngineScene.EnumerateObjects(type, includeInactive))
            {
                return o;
            }
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            List<T> result = new List<T>();
            foreach (Object o in EngineScene.EnumerateObjects(typeof(T), includeInactive))
            {
                result.Add((T)o);
            }
            return result.ToArray();
        }
    }
}
