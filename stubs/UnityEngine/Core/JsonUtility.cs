// Stand-in for the Unity engine: UnityEngine.JsonUtility, on Newtonsoft.Json under the engine's
// field rules (FieldSerializer.cs): public or [SerializeField] instance fields, [Serializable] nested
// classes, arrays and lists; no properties, no dictionaries. Engine objects are read from {"instanceID":n}.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    /// <summary>Objects from JSON, by their serialized fields.</summary>
    public static partial class JsonUtility
    {
        private static JsonSerializer s_Serializer;

        private static JsonSerializer Serializer() => s_Serializer ??= FieldSerializer.CreateSerializer(new InstanceIdConverter());

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            if (typeof(MonoBehaviour).IsAssignableFrom(type) || typeof(ScriptableObject).IsAssignableFrom(type))
            {
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            }
            object result = FieldSerializer.New(type);
            result = Overwrite(json, result);
            FieldSerializer.FillNulls(result);
            return result;
        }

        /// <summary>Sets the fields named in the JSON object; the others keep their values. Returns the object (a boxed copy for structs).</summary>
        private static object Overwrite(string json, object target)
        {
            JToken token = JToken.Parse(json);
            if (token is not JObject obj)
            {
                throw new ArgumentException("JSON must represent an object type.");
            }
            PopulateFields(obj, target, Serializer());
            return target;
        }

        /// <summary>Sets each serialized field found in <paramref name="obj"/>.</summary>
        internal static void PopulateFields(JObject obj, object target, JsonSerializer serializer)
        {
            foreach (JProperty property in obj.Properties())
            {
                FieldInfo f = FieldSerializer.FindField(target.GetType(), property.Name);
                if (f is not null)
                {
                    f.SetValue(target, property.Value.ToObject(f.FieldType, serializer));
                }
            }
        }

        /// <summary>Engine objects in JSON: {"instanceID":n}; read back as the live object with that id when it exists.</summary>
        private sealed class InstanceIdConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteStartObject();
                writer.WritePropertyName("instanceID");
                writer.WriteValue(value is Object o && o ? o.GetInstanceID() : 0);
                writer.WriteEndObject();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                JToken token = JToken.Load(reader);
                int id = token is JObject o ? (int?)o["instanceID"] ?? 0 : 0;
                if (id == 0)
                {
                    return null;
                }
                foreach (Object candidate in EngineScene.EnumerateObjects(objectType, true))
                {
                    if (candidate.GetInstanceID() == id)
                    {
                        return candidate;
                    }
                }
                return null;
            }
        }
    }
}
