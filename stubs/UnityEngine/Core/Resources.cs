// Stand-in for the Unity engine: UnityEngine.Resources, loading the project's assets from JSON.
//
// ASSET FORMAT. An asset is a JSON file under a `Resources/` folder beside the code; the program's
// project file embeds it as the manifest resource `Resources/<path>.json`, and Resources.Load("<path>")
// (case-insensitive, without extension) finds it in any loaded assembly. The file is one of:
//
// 1. A ScriptableObject:  {"$type": "Full.Type.Name", "<field>": <value>, ...}
//    Fields follow JsonUtility's rules (public or [SerializeField] instance fields, [Serializable]
//    classes, arrays, lists; enums as numbers or names; Vector3 and the like as {"x":..,"y":..,"z":..}).
//
// 2. A prefab:  {"$prefab": <node>}
//    <node> = {"name": "X", "active": true, "tag": "Untagged", "layer": 0,
//              "components": [{"$type": "Full.Type.Name", "<member>": <value>, ...}, ...],
//              "children": [<node>, ...]}
//    Every key but "name" may be left out (defaults: active, "Untagged", layer 0, no components or
//    children). A component entry of type UnityEngine.Transform or UnityEngine.RectTransform sets the
//    object's transform (a RectTransform replaces the Transform): its keys are the transform's
//    properties, applied in the order written (localPosition, localEulerAngles, localRotation,
//    localScale; anchorMin, anchorMax, pivot, sizeDelta, anchoredPosition...). Other entries add a
//    component; their keys are serialized fields, plus "enabled" for a Behaviour and, for the
//    engine's own component types, their public settable properties (e.g. a Text's "text").
//    "$type" may also be a type's short name when it is unique.
//    An event member (e.g. a Button's "onClick", a Slider's "onValueChanged") carries the calls set in
//    the editor, which the event makes before its run-time listeners (see PersistentCall in Events.cs):
//      {"m_PersistentCalls": [{"m_Target": {"$ref": "Path", "$component": "TypeName"}, "m_MethodName": "Name",
//                              "m_FloatArgument": 1}, ...]}
//    The target's method of that name is called without argument, or with "m_FloatArgument" (left
//    out: 0) for its one float parameter.
//
// 3. A material:  {"$type": "UnityEngine.Material", "color": {"r": 1, "g": 0, "b": 0, "a": 1}}
//
// References to engine objects, in any field:
//    null                                         no object
//    {"$asset": "Other/Path"}                     another asset (a prefab given as the field's type:
//                                                 the GameObject, or the component of that type on its root)
//    {"$ref": "Child/Grandchild", "$component": "TypeName"}
//                                                 inside a prefab: the object at that path from the
//                                                 prefab root ("" = the root), as the field's type, or
//                                                 its component named by "$component"
//
// Art that no file describes (Sprite, Material, Texture2D, AudioClip...): Load returns a blank
// placeholder object of the asked type, named after the path. A missing prefab, ScriptableObject or
// untyped Load returns null.
//
// Loaded assets are cached (the same object for the same path) until EngineHost.Reset. Prefabs are
// inactive templates: outside the scene, no Awake/Update, until Instantiate copies them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    /// <summary>Loads the project's assets by path.</summary>
    public static partial class Resources
    {
        private static readonly Dictionary<string, Object> s_Assets = new Dictionary<string, Object>();
        private static readonly Dictionary<(string, Type), Object> s_Placeholders = new Dictionary<(string, Type), Object>();
        private static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();
        private static Dictionary<string, (Assembly assembly, string name)> s_Index;
        private static int s_IndexedAssemblies;

        public static Object Load(string path) => Load(path, typeof(Object));

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type systemTypeInstance)
        {
            Type type = systemTypeInstance ?? typeof(Object);
            string key = Key(path);
            Object main = LoadAsset(key);
            if (main is not null)
            {
                if (type.IsInstanceOfType(main))
                {
                    return main;
                }
                if (main is GameObject go && typeof(Component).IsAssignableFrom(type))
                {
                    return go.GetComponent(type);
                }
                return null;
            }
            if (type == typeof(Object) || type.IsAbstract || typeof(GameObject).IsAssignableFrom(type) ||
                typeof(Component).IsAssignableFrom(type) || typeof(ScriptableObject).IsAssignableFrom(type))
            {
                return null;
            }
            if (!s_Placeholders.TryGetValue((key, type), out Object placeholder))
            {
                placeholder = (Object)FieldSerializer.New(type);
                placeholder.m_Name = Path.GetFileName(path);
                s_Placeholders[(key, type)] = placeholder;
            }
            return placeholder;
        }

        internal static void ClearCache()
        {
            s_Assets.Clear();
            s_Placeholders.Clear();
        }

        private static string Key(string path) => (path ?? "").Replace('\\', '/').Trim('/').ToLowerInvariant();

        // ---- Finding the files ----

        private static string ReadText(string key)
        {
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            if (s_Index is null || s_IndexedAssemblies != assemblies.Length)
            {
                Dictionary<string, (Assembly, string)> index = new Dictionary<string, (Assembly, string)>();
                foreach (Assembly assembly in assemblies)
                {
                    if (assembly.IsDynamic)
                    {
                        continue;
                    }
                    foreach (string name in assembly.GetManifestResourceNames())
                    {
                        string n = name.Replace('\\', '/');
                        if (n.StartsWith("Resources/", StringComparison.OrdinalIgnoreCase) && n.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
                        {
                            index.TryAdd(Key(n.Substring(10, n.Length - 15)), (assembly, name));
                        }
                    }
                }
                s_Index = index;
                s_IndexedAssemblies = assemblies.Length;
            }
            if (!s_Index.TryGetValue(key, out (Assembly assembly, string name) found))
            {
                return null;
            }
            using Stream stream = found.assembly.GetManifestResourceStream(found.name);
            using StreamReader reader = new StreamReader(stream);
            return reader.ReadToEnd();
        }

        internal static Type ResolveType(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            if (s_Types.TryGetValue(name, out Type cached))
            {
                return cached;
            }
            Type found = null;
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly assembly in assemblies)
            {
                found = assembly.GetType(name);
                if (found is not null)
                {
                    break;
                }
            }
            if (found is null)
            {
                foreach (Assembly assembly in assemblies.Where(a => !a.IsDynamic))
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
                    found = types.FirstOrDefault(t => t.Name == name || t.FullName?.Replace('+', '.') == name);
                    if (found is not null)
                    {
                        break;
                    }
                }
            }
            if (found is not null)
            {
                s_Types[name] = found;
            }
            return found;
        }

        // ---- Building the assets ----

        private static Object LoadAsset(string key)
        {
            if (s_Assets.TryGetValue(key, out Object cached))
            {
                if (cached)
                {
                    return cached;
                }
                s_Assets.Remove(key);
            }
            string text = ReadText(key);
            if (text is null)
            {
                return null;
            }
            JObject json = JObject.Parse(text);
            string name = key.Contains('/') ? key.Substring(key.LastIndexOf('/') + 1) : key;
            if (json["$prefab"] is JObject prefab)
            {
                return BuildPrefab(key, prefab);
            }
            Type type = ResolveType((string)json["$type"]);
            if (type == typeof(Material))
            {
                Material material = new Material { name = OriginalName(key, name) };
                s_Assets[key] = material;
                Populate(material, json, Serializer(null));
                return material;
            }
            if (type is null || !typeof(ScriptableObject).IsAssignableFrom(type))
            {
                Debug.LogError("Resources: '" + key + "' names no ScriptableObject or Material type ($type) and is no prefab ($prefab).");
                return null;
            }
            ScriptableObject so = (ScriptableObject)FieldSerializer.New(type);
            so.m_Name = OriginalName(key, name);
            s_Assets[key] = so;
            Populate(so, json, Serializer(null));
            FieldSerializer.FillNulls(so);
            so.CallMessage("Awake");
            so.CallMessage("OnEnable");
            return so;
        }

        /// <summary>The file name as written in the index (keys are lower case).</summary>
        private static string OriginalName(string key, string fallback)
        {
            if (s_Index.TryGetValue(key, out (Assembly assembly, string name) found))
            {
                string n = found.name.Replace('\\', '/');
                n = n.Substring(n.LastIndexOf('/') + 1);
                return n.EndsWith(".json", StringComparison.OrdinalIgnoreCase) ? n.Substring(0, n.Length - 5) : n;
            }
            return fallback;
        }

        private static GameObject BuildPrefab(string key, JObject node)
        {
            List<(JObject entry, Object target)> entries = new List<(JObject, Object)>();
            bool wasCreating = EngineScene.s_CreatingTemplate;
            EngineScene.s_CreatingTemplate = true;
            GameObject root;
            try
            {
                root = CreateNode(node, null, entries);
            }
            finally
            {
                EngineScene.s_CreatingTemplate = wasCreating;
            }
            s_Assets[key] = root;
            JsonSerializer serializer = Serializer(root);
            foreach ((JObject entry, Object target) in entries)
            {
                Populate(target, entry, serializer);
                FieldSerializer.FillNulls(target);
            }
            return root;
        }

        /// <summary>Makes the object, its components (fields set later) and its children.</summary>
        private static GameObject CreateNode(JObject node, Transform parent, List<(JObject, Object)> entries)
        {
            GameObject go = new GameObject((string)node["name"] ?? "GameObject", false)
            {
                m_ActiveSelf = (bool?)node["active"] ?? true,
                m_Layer = (int?)node["layer"] ?? 0
            };
            go.tag = (string)node["tag"];
            if (parent is not null)
            {
                go.m_Transform.m_Parent = parent;
                parent.m_Children.Add(go.m_Transform);
            }
            HashSet<Component> claimed = new HashSet<Component>();
            if (node["components"] is JArray components)
            {
                foreach (JObject entry in components.OfType<JObject>())
                {
                    string typeName = (string)entry["$type"];
                    Type type = ResolveType(typeName);
                    if (type is null || !typeof(Component).IsAssignableFrom(type))
                    {
                        Debug.LogError("Resources: unknown component type '" + typeName + "' on '" + go.m_Name + "'.");
                        continue;
                    }
                    Component component;
                    if (typeof(Transform).IsAssignableFrom(type))
                    {
                        component = go.AddComponent(type);
                    }
                    else
                    {
                        // A component that a RequireComponent already added is used for its own entry.
                        component = go.m_Components.FirstOrDefault(c => c.GetType() == type && !(c is Transform) && !claimed.Contains(c));
                        component ??= go.AddComponent(type);
                    }
                    if (component is null)
                    {
                        continue;
                    }
                    claimed.Add(component);
                    entries.Add((entry, component));
                }
            }
            if (node["children"] is JArray children)
            {
                foreach (JObject child in children.OfType<JObject>())
                {
                    CreateNode(child, go.m_Transform, entries);
                }
            }
            return go;
        }

        /// <summary>Sets the members named in a JSON object (fields; "enabled"; the engine types' properties).</summary>
        private static void Populate(Object target, JObject json, JsonSerializer serializer)
        {
            Type type = target.GetType();
            foreach (JProperty property in json.Properties())
            {
                if (property.Name.StartsWith("$"))
                {
                    continue;
                }
                if (property.Name == "enabled" && target is Behaviour behaviour)
                {
                    behaviour.m_Enabled = (bool)property.Value;
                    continue;
                }
                FieldInfo field = FieldSerializer.FindField(type, property.Name);
                if (field is not null)
                {
                    field.SetValue(target, property.Value.ToObject(field.FieldType, serializer));
                    continue;
                }
                PropertyInfo member = type.GetProperty(property.Name, BindingFlags.Instance | BindingFlags.Public);
                if (member is not null && member.CanWrite && member.GetSetMethod() is not null && FieldSerializer.IsEngineType(member.DeclaringType))
                {
                    member.SetValue(target, property.Value.ToObject(member.PropertyType, serializer));
                    continue;
                }
                Debug.LogWarning("Resources: '" + type.Name + "' has no serialized member '" + property.Name + "'.");
            }
        }

        private static JsonSerializer Serializer(GameObject prefabRoot) => FieldSerializer.CreateSerializer(new ReferenceConverter(prefabRoot));

        /// <summary>Reads {"$asset": path} and {"$ref": path, "$component": type} as engine objects.</summary>
        private sealed class ReferenceConverter : JsonConverter
        {
            private readonly GameObject m_Root;

            public ReferenceConverter(GameObject root)
            {
                m_Root = root;
            }

            public override bool CanWrite => false;

            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                JToken token = JToken.Load(reader);
                if (token.Type == JTokenType.Null || token is not JObject json)
                {
                    return null;
                }
                if (json["$asset"] is JToken asset)
                {
                    Object loaded = Load((string)asset, objectType);
                    if (loaded is null)
                    {
                        Debug.LogWarning("Resources: no asset '" + (string)asset + "' of type " + objectType.Name + ".");
                    }
                    return loaded;
                }
                if (json["$ref"] is JToken reference)
                {
                    if (m_Root is null)
                    {
                        Debug.LogError("Resources: \"$ref\" is only valid inside a prefab.");
                        return null;
                    }
                    string path = (string)reference ?? "";
                    Transform found = path.Length == 0 ? m_Root.m_Transform : m_Root.m_Transform.Find(path);
                    Object result = null;
                    if (found is not null)
                    {
                        string componentName = (string)json["$component"];
                        if (!string.IsNullOrEmpty(componentName))
                        {
                            result = found.m_GameObject.GetComponent(componentName);
                        }
                        else if (objectType.IsAssignableFrom(typeof(GameObject)))
                        {
                            result = found.m_GameObject;
                        }
                        else if (typeof(Component).IsAssignableFrom(objectType))
                        {
                            result = found.m_GameObject.GetComponent(objectType);
                        }
                    }
                    if (result is null || !objectType.IsInstanceOfType(result))
                    {
                        Debug.LogWarning("Resources: no " + objectType.Name + " at \"" + path + "\" in prefab '" + m_Root.m_Name + "'.");
                        return null;
                    }
                    return result;
                }
                return null;
            }
        }
    }
}
