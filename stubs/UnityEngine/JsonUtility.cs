// Stand-in for UnityEngine.JsonUtility: JSON of the fields Unity serializes (public or
// [SerializeField], [Serializable] nested types, arrays and lists). Object references are left
// out, as they are not plain data. Enums are written as numbers and read from numbers or names.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
                return string.Empty;

            // Whatever the root is, it is written as it stands, so a list or array at the top
            // comes out as a JSON array, whereas Unity's JsonUtility supports only objects at the
            // top level.
            return Write(obj, obj.GetType()).ToJsonString(new JsonSerializerOptions { WriteIndented = prettyPrint });
        }

        public static T FromJson<T>(string json)
        {
            // A type derived from Object, such as a MonoBehaviour, is built here without an owner,
            // where Unity's FromJson refuses such types and throws.
            object result = typeof(T).IsValueType ? RuntimeHelpers.GetUninitializedObject(typeof(T)) : Activator.CreateInstance(typeof(T), true);
            FromJsonOverwrite(json, result);
            return (T)result;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json))
                return;

            if (JsonNode.Parse(json) is JsonObject node)
                Overwrite(node, objectToOverwrite);
        }

        private static JsonNode Write(object value, Type type)
        {
            // A null string, list or nested serializable class is written as JSON null here, while
            // Unity writes an empty string, an empty array or an object of default values.
            if (value == null || value is Object)
                return null;

            Type t = value.GetType();

            if (t.IsEnum)
                return JsonValue.Create(Convert.ToInt64(value));
            if (value is string s)
                return JsonValue.Create(s);
            if (value is bool b)
                return JsonValue.Create(b);
            if (value is double d)
                return JsonValue.Create(d);
            if (value is float f)
                return JsonValue.Create(f);
            if (t.IsPrimitive)
                return JsonValue.Create(Convert.ToInt64(value));

            if (value is IList list)
            {
                JsonArray array = new JsonArray();
                foreach (object item in list)
                    array.Add(Write(item, item?.GetType()));
                return array;
            }

            JsonObject node = new JsonObject();
            foreach (FieldInfo field in Serialization.SerializedFields(t))
            {
                // These fields are skipped here, whereas Unity writes an object reference as an
                // object that holds its instanceID.
                if (typeof(Object).IsAssignableFrom(field.FieldType))
                    continue;

                node[field.Name] = Write(field.GetValue(value), field.FieldType);
            }
            return node;
        }

        /// <summary>Overwrites the fields named in the node; fields it doesn't name keep their values.</summary>
        public static void Overwrite(JsonObject node, object target)
        {
            foreach (FieldInfo field in Serialization.SerializedFields(target.GetType()))
            {
                if (!node.TryGetPropertyValue(field.Name, out JsonNode value) || IsReference(field.FieldType))
                    continue;

                field.SetValue(target, Read(value, field.FieldType, field.GetValue(target)));
            }
        }

        /// <summary>True for Object references and arrays or lists of them, which JSON can't carry.</summary>
        public static bool IsReference(Type type)
        {
            if (type.IsArray)
                return IsReference(type.GetElementType());

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                return IsReference(type.GetGenericArguments()[0]);

            return typeof(Object).IsAssignableFrom(type);
        }

        public static object Read(JsonNode value, Type type, object existing)
        {
            if (value == null)
                return type.IsValueType ? RuntimeHelpers.GetUninitializedObject(type) : null;

            if (type.IsEnum)
            {
                JsonValue v = value.AsValue();
                if (v.TryGetValue(out string name))
                    return Enum.Parse(type, name);
                return Enum.ToObject(type, v.GetValue<long>());
            }

            if (type == typeof(string))
                return value.GetValue<string>();
            if (type == typeof(bool))
                return value.GetValue<bool>();
            if (type.IsPrimitive)
                return Convert.ChangeType(value.GetValue<double>(), type, CultureInfo.InvariantCulture);

            if (type.IsArray)
            {
                JsonArray array = value.AsArray();
                Type element = type.GetElementType();
                Array result = Array.CreateInstance(element, array.Count);
                Array old = existing as Array;
                for (int i = 0; i < array.Count; i++)
                    result.SetValue(Read(array[i], element, old != null && i < old.Length ? old.GetValue(i) : null), i);
                return result;
            }

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                JsonArray array = value.AsArray();
                Type element = type.GetGenericArguments()[0];
                IList result = (IList)Activator.CreateInstance(type);
                IList old = existing as IList;
                for (int i = 0; i < array.Count; i++)
                    result.Add(Read(array[i], element, old != null && i < old.Count ? old[i] : null));
                return result;
            }

            object target = existing ?? (type.IsValueType ? RuntimeHelpers.GetUninitializedObject(type) : Activator.CreateInstance(type, true));
            Overwrite(value.AsObject(), target);
            return target;
        }
    }
}
