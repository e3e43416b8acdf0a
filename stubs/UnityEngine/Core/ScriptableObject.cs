// Stand-in for the Unity engine: UnityEngine.ScriptableObject, a data object outside the scene.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A data object that is not attached to a GameObject (assets loaded by Resources).</summary>
    public partial class ScriptableObject : Object
    {
        /// <summary>Live instances (for FindObjectOfType and Reset).</summary>
        internal static readonly List<ScriptableObject> s_Live = new List<ScriptableObject>();

        public ScriptableObject()
        {
            s_Live.Add(this);
        }

        /// <summary>Calls a parameterless message method (Awake, OnEnable) if the type declares one.</summary>
        internal void CallMessage(string name)
        {
            for (Type t = GetType(); t is not null && t != typeof(ScriptableObject); t = t.BaseType)
            {
                System.Reflection.MethodInfo m = t.GetMethod(name,
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
                if (m is not null)
                {
                    try
                    {
                        m.Invoke(this, null);
                    }
                    catch (System.Reflection.TargetInvocationException e)
                    {
                        Debug.LogException(e.InnerException ?? e, this);
                    }
                    return;
                }
            }
        }
    }
}
