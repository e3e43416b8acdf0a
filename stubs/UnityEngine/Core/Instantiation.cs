// Stand-in for the Unity engine: Object.Instantiate. A deep copy of the object tree (GameObjects,
// Transforms and every component's serialized fields, see FieldSerializer.cs); references to engine
// objects inside the copied tree are re-pointed at the copies, other references are shared.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class Instantiation
    {
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject sourceRoot = original as GameObject ?? (original as Component)?.m_GameObject;
            if (sourceRoot is null)
            {
                return CloneAsset(original);
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            List<(Component source, Component copy)> components = new List<(Component, Component)>();
            GameObject root = CloneTree(sourceRoot.m_Transform, map, components);
            foreach ((Component sourceComponent, Component copy) in components)
            {
                FieldSerializer.CopyFields(sourceComponent, copy, map);
                if (sourceComponent is Behaviour b)
                {
                    ((Behaviour)copy).m_Enabled = b.m_Enabled;
                }
            }
            root.m_Name = sourceRoot.m_Name + "(Clone)";

            // Place the copy: under the parent keeping its local pose, or at the original's world pose.
            Transform t = root.m_Transform;
            Transform source = sourceRoot.m_Transform;
            bool keepWorld = parent is null || worldPositionStays || position.HasValue;
            Vector3 worldPosition = position ?? source.position;
            Quaternion worldRotation = rotation ?? source.rotation;
            Vector3 worldScale = source.lossyScale;
            if (parent is not null)
            {
                t.m_Parent = parent;
                parent.m_Children.Add(t);
            }
            if (keepWorld)
            {
                t.rotation = worldRotation;
                t.position = worldPosition;
                if (parent is not null && worldPositionStays && !position.HasValue)
                {
                    Vector3 parentScale = parent.lossyScale;
                    t.localScale = new Vector3(
                        parentScale.x == 0f ? 0f : worldScale.x / parentScale.x,
                        parentScale.y == 0f ? 0f : worldScale.y / parentScale.y,
                        parentScale.z == 0f ? 0f : worldScale.z / parentScale.z);
                }
            }
            if (parent is null || parent.m_GameObject.m_InScene)
            {
                EngineScene.EnterScene(root);
            }
            return map[original];
        }

        private static GameObject CloneTree(Transform source, Dictionary<Object, Object> map, List<(Component, Component)> components)
        {
            GameObject sourceGo = source.m_GameObject;
            GameObject go = new GameObject(sourceGo.m_Name, false)
            {
                m_ActiveSelf = sourceGo.m_ActiveSelf,
                m_Tag = sourceGo.m_Tag,
                m_Layer = sourceGo.m_Layer
            };
            map[sourceGo] = go;
            if (source.GetType() != typeof(Transform))
            {
                go.AddComponent(source.GetType());
            }
            Transform t = go.m_Transform;
            t.m_LocalPosition = source.m_LocalPosition;
            t.m_LocalRotation = source.m_LocalRotation;
            t.m_LocalScale = source.m_LocalScale;
            map[source] = t;
            components.Add((source, t));
            foreach (Component c in sourceGo.m_Components)
            {
                if (c is Transform || c.m_Destroyed)
                {
                    continue;
                }
                Component copy = (Component)FieldSerializer.New(c.GetType());
                EngineScene.Attach(go, copy);
                map[c] = copy;
                components.Add((c, copy));
            }
            foreach (Transform child in source.m_Children)
            {
                GameObject childCopy = CloneTree(child, map, components);
                childCopy.m_Transform.m_Parent = t;
                t.m_Children.Add(childCopy.m_Transform);
            }
            return go;
        }

        /// <summary>A copy of an object that is not in the scene (ScriptableObject, material, ...).</summary>
        private static Object CloneAsset(Object original)
        {
            Object copy = (Object)FieldSerializer.New(original.GetType());
            FieldSerializer.CopyFields(original, copy, new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance) { [original] = copy });
            copy.m_Name = original.name + "(Clone)";
            if (copy is ScriptableObject so)
            {
                so.CallMessage("Awake");
                so.CallMessage("OnEnable");
            }
            return copy;
        }
    }
}
