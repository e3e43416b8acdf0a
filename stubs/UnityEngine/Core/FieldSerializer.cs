// Stand-in for the Unity engine: the serializer's field rules, shared by JsonUtility, Instantiate and
// Resources. A field is serialized when it is an instance field, not [NonSerialized], not readonly,
// public or [SerializeField], and of a serializable type: primitives, strings, enums, engine objects
// (as references), [Serializable] classes and structs, arrays and List<T> of those. Properties and
// dictionaries are not. Types of the engine stand-in itself (this assembly) are serialized in full
// (all their instance fields, e.g. a Text's text), so their state survives Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine.Events;

// [Serializable] and [NonSerialized] are the engine's serializer markers, read here on purpose.
#pragma warning disable SYSLIB0050

namespace UnityEngine
{
    internal static class FieldSerializer
    {
        private const int MaxDepth = 10;
        private static readonly Assembly s_EngineAssembly = typeof(Object).Assembly;
        private static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        private static readonly Dictionary<Type, bool> s_PlainStructs = new Dictionary<Type, bool>();
        private static readonly HashSet<Type> s_CoreBases = new HashSet<Type>
        {
            typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject), typeof(GameObject), typeof(Transform)
        };
        private static readonly object s_Lock = new object();
        private static readonly FieldContractResolver s_Resolver = new FieldContractResolver();

        internal static bool IsEngineType(Type t) => t.Assembly == s_EngineAssembly;

        /// <summary>Whether a value of this type is serialized (as a field type).</summary>
        internal static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t == typeof(string) || t.IsEnum)
            {
                return !t.IsPointer && t != typeof(IntPtr) && t != typeof(UIntPtr);
            }
            if (typeof(Object).IsAssignableFrom(t) || typeof(UnityEventBase).IsAssignableFrom(t))
            {
                return true;
            }
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsPointer || t.IsInterface || t.IsGenericParameter)
            {
                return false;
            }
            if (t.IsArray)
            {
                // A jagged array passes this check because the element type is tested with the
                // same rules, and a List of lists passes the same way at the next check. Unity
                // does not serialize nested containers, so it skips such fields.
                return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializableType(t.GetGenericArguments()[0]);
            }
            if (IsEngineType(t))
            {
                return true;
            }
            if (t.Assembly == typeof(object).Assembly || t.IsAbstract || t.IsGenericTypeDefinition)
            {
                return false;
            }
            return (t.Attributes & TypeAttributes.Serializable) != 0;
        }

        /// <summary>The serialized fields of a type, base classes first.</summary>
        internal static FieldInfo[] Fields(Type type)
        {
            lock (s_Lock)
            {
                if (s_Fields.TryGetValue(type, out FieldInfo[] found))
                {
                    return found;
                }
                List<Type> chain = new List<Type>();
                for (Type t = type; t is not null && t != typeof(object) && !s_CoreBases.Contains(t); t = t.BaseType)
                {
                    chain.Add(t);
                }
                chain.Reverse();
                List<FieldInfo> fields = new List<FieldInfo>();
                foreach (Type t in chain)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (IsSerializedField(f))
                        {
                            fields.Add(f);
                        }
                    }
                }
                found = fields.ToArray();
                s_Fields[type] = found;
                return found;
            }
        }

        private static bool IsSerializedField(FieldInfo f)
        {
            if (f.IsLiteral || (f.Attributes & FieldAttributes.NotSerialized) != 0 || !IsSerializableType(f.FieldType))
            {
                return false;
            }
            if (IsEngineType(f.DeclaringType))
            {
                return true;
            }
            return !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));
        }

        internal static FieldInfo FindField(Type type, string name)
        {
            foreach (FieldInfo f in Fields(type))
            {
                if (f.Name == name)
                {
                    return f;
                }
            }
            return null;
        }

        /// <summary>A new object of the type: its parameterless constructor, or an uninitialized one if it has none.</summary>
        internal static object New(Type type)
        {
            if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) is not null)
            {
                return Activator.CreateInstance(type, true);
            }
            object o = RuntimeHelpers.GetUninitializedObject(type);
            if (o is Object engineObject)
            {
                engineObject.m_InstanceId = Object.NextInstanceId();
            }
            return o;
        }

        // ---- Defaults of the serializer ----

        /// <summary>Serialized fields are never null after the serializer made an object: "" strings, empty arrays and lists, new events and classes.</summary>
        internal static void FillNulls(object obj, int depth = 0)
        {
            if (obj is null || depth > 7 || IsEngineType(obj.GetType()))
            {
                return;
            }
            foreach (FieldInfo f in Fields(obj.GetType()))
            {
                if (f.FieldType.IsValueType || typeof(Object).IsAssignableFrom(f.FieldType))
                {
                    continue;
                }
                object value = f.GetValue(obj);
                if (value is null)
                {
                    value = DefaultOf(f.FieldType, depth);
                    if (value is not null)
                    {
                        f.SetValue(obj, value);
                    }
                }
                else
                {
                    FillNullsIn(value, depth + 1);
                }
            }
        }

        /// <summary>Fills the nulls of a serializable class value, or of the class items of a list or array.</summary>
        private static void FillNullsIn(object value, int depth)
        {
            switch (value)
            {
                case string:
                case UnityEventBase:
                case Object:
                    return;
                case IList list:
                    foreach (object item in list)
                    {
                        if (item is not null && !item.GetType().IsValueType)
                        {
                            FillNullsIn(item, depth + 1);
                        }
                    }
                    return;
                default:
                    FillNulls(value, depth);
                    return;
            }
        }

        private static object DefaultOf(Type t, int depth)
        {
            if (t == typeof(string))
            {
                return "";
            }
            if (t.IsArray)
            {
                return Array.CreateInstance(t.GetElementType(), 0);
            }
            if (t.IsAbstract || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) is null)
            {
                return null;
            }
            object value = Activator.CreateInstance(t, true);
            if (!(value is IList) && !(value is UnityEventBase))
            {
                FillNulls(value, depth + 1);
            }
            return value;
        }

        // ---- Deep copy (Instantiate) ----

        /// <summary>Copies the serialized fields of <paramref name="source"/> into <paramref name="target"/>; engine objects found in <paramref name="map"/> are re-pointed at their copies.</summary>
        internal static void CopyFields(object source, object target, IDictionary<Object, Object> map)
        {
            foreach (FieldInfo f in Fields(source.GetType()))
            {
                f.SetValue(target, CopyValue(f.GetValue(source), map, 0));
            }
        }

        private static object CopyValue(object value, IDictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null:
                    return null;
                case string:
                    return value;
                case Object o:
                    return map.TryGetValue(o, out Object copy) ? copy : o;
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || depth > MaxDepth)
            {
                return value;
            }
            if (value is Array array)
            {
                Array result = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    result.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                }
                return result;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList source = (IList)value;
                IList result = (IList)Activator.CreateInstance(t, source.Count);
                foreach (object item in source)
                {
                    result.Add(CopyValue(item, map, depth + 1));
                }
                return result;
            }
            if (t.IsValueType && IsPlainStruct(t))
            {
                return value;
            }
            if (!IsSerializableType(t))
            {
                return value;
            }
            // The clone is made with the runtime type of the value, so a derived class held in a
            // field of a base class type stays derived and keeps its own fields. Unity, without
            // SerializeReference, serializes such a field by its declared type.
            object clone = New(t);
            foreach (FieldInfo f in Fields(t))
            {
                f.SetValue(clone, CopyValue(f.GetValue(value), map, depth + 1));
            }
            return clone;
        }

        /// <summary>A struct whose fields hold no references (copied as a whole).</summary>
        private static bool IsPlainStruct(Type t)
        {
            lock (s_Lock)
            {
                if (s_PlainStructs.TryGetValue(t, out bool plain))
                {
                    return plain;
                }
            }
            bool result = t.IsPrimitive || t.IsEnum ||
                t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).All(f => f.FieldType.IsValueType && IsPlainStruct(f.FieldType));
            lock (s_Lock)
            {
                s_PlainStructs[t] = result;
            }
            return result;
        }

        // ---- JSON (Newtonsoft.Json under the serializer's rules) ----

        /// <summary>A serializer that follows the field rules; engine object references go through <paramref name="objectConverter"/>.</summary>
        internal static JsonSerializer CreateSerializer(JsonConverter objectConverter)
        {
            JsonSerializerSettings settings = new JsonSerializerSettings
            {
                ContractResolver = s_Resolver,
                MissingMemberHandling = MissingMemberHandling.Ignore,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                TypeNameHandling = TypeNameHandling.None,
                FloatParseHandling = FloatParseHandling.Double
            };
            settings.Converters.Add(objectConverter);
            return JsonSerializer.Create(settings);
        }

        /// <summary>Members are the serialized fields, under their own names; Json.NET attributes of the classes are not the engine's and are ignored.</summary>
        private sealed class FieldContractResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) => Fields(objectType).Cast<MemberInfo>().ToList();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                FieldInfo field = (FieldInfo)member;
                property.PropertyName = field.Name;
                property.Readable = true;
                property.Writable = true;
                property.Ignored = false;
                property.Required = Required.Default;
                property.Converter = null;
                property.DefaultValueHandling = DefaultValueHandling.Include;
                property.NullValueHandling = NullValueHandling.Include;
                property.ShouldSerialize = null;
                if (field.FieldType.IsArray || typeof(IList).IsAssignableFrom(field.FieldType))
                {
                    property.ObjectCreationHandling = ObjectCreationHandling.Replace;
                }
                return property;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract contract = base.CreateObjectContract(objectType);
                contract.Converter = null;
                contract.MemberSerialization = MemberSerialization.Fields;
                if (contract.DefaultCreator is null)
                {
                    contract.DefaultCreator = () => New(objectType);
                }
                return contract;
            }

            protected override JsonContract CreateContract(Type objectType)
            {
                // Serializable classes are objects of fields even when they are enumerable or have a type converter.
                if (!objectType.IsPrimitive && objectType != typeof(string) && !objectType.IsEnum && !objectType.IsArray &&
                    !(objectType.IsGenericType && objectType.GetGenericTypeDefinition() == typeof(List<>)) &&
                    Nullable.GetUnderlyingType(objectType) is null && IsSerializableType(objectType) && !typeof(Object).IsAssignableFrom(objectType))
                {
                    return CreateObjectContract(objectType);
                }
                JsonContract contract = base.CreateContract(objectType);
                contract.Converter = null;
                return contract;
            }
        }
    }
}
