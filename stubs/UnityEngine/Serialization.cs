// Stand-in for Unity's serialization rules and prefab cloning: which fields Unity serializes,
// deep copies of serialized values with references inside a cloned hierarchy remapped, and the
// hierarchy clone behind Object.Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class Serialization
    {
        /// <summary>Unity serializes public or [SerializeField] instance fields of serializable types.</summary>
        public static bool IsSerialized(FieldInfo field)
        {
            if (field.IsStatic || field.IsInitOnly || field.IsLiteral || field.IsNotSerialized)
                return false;

            if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null)
                return false;

            return IsSerializableType(field.FieldType);
        }

        public static bool IsSerializableType(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
                return true;

            // An array or list whose elements are themselves arrays or lists passes this check,
            // whereas Unity skips such nested containers. Multidimensional arrays are refused
            // here, as they are in Unity.
            if (type.IsArray)
                return type.GetArrayRank() == 1 && IsSerializableType(type.GetElementType());

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                return IsSerializableType(type.GetGenericArguments()[0]);

            if (typeof(Delegate).IsAssignableFrom(type) || type.IsAbstract || type.IsGenericType)
                return false;

            return type.IsSerializable || type.Namespace == "UnityEngine";
        }

        public static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            List<Type> chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(MonoBehaviour) && t != typeof(ValueType); t = t.BaseType)
                chain.Insert(0, t);

            return chain.SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(IsSerialized);
        }

        public static object DeepCopy(object value, Type type, Func<object, object> remap)
        {
            if (value == null)
                return null;

            if (value is Object)
                return remap(value);

            Type t = value.GetType();

            if (t.IsPrimitive || t.IsEnum || value is string)
                return value;

            if (t.IsArray)
            {
                Array source = (Array)value;
                Array copy = Array.CreateInstance(t.GetElementType(), source.Length);
                for (int i = 0; i < source.Length; i++)
                    copy.SetValue(DeepCopy(source.GetValue(i), t.GetElementType(), remap), i);
                return copy;
            }

            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList source = (IList)value;
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object item in source)
                    copy.Add(DeepCopy(item, t.GetGenericArguments()[0], remap));
                return copy;
            }

            if (value is Events.UnityEvent unityEvent)
                return unityEvent.CopyPersistent(remap);

            // Here nested serializable classes are copied to any depth, while Unity's serializer
            // stops at a depth of 10 levels.
            if (IsSerializableType(t) && !(t.Namespace ?? "").StartsWith("System"))
            {
                object copy = RuntimeHelpers.GetUninitializedObject(t);
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    field.SetValue(copy, IsSerialized(field) || t.Namespace == "UnityEngine"
                        ? DeepCopy(field.GetValue(value), field.FieldType, remap)
                        : field.GetValue(value));
                return copy;
            }

            return value;
        }
    }

    internal static class Cloner
    {
        /// <summary>
        /// Clones a hierarchy with its components and serialized values, remapping references that
        /// point inside it, then wakes it (Awake/OnEnable inside this call, after the position is set).
        /// </summary>
        internal static GameObject CloneHierarchy(GameObject source, Transform parent, Vector3? position)
        {
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root;

            Engine.BeginSilent();
            try
            {
                root = CloneObject(source, null, map);
                root.name = source.name + "(Clone)";

                foreach (KeyValuePair<object, object> pair in map.ToArray())
                    if (pair.Key is Component original)
                        ((Component)pair.Value).CopyFrom(original, o => map.TryGetValue(o, out object mapped) ? mapped : o);

                if (parent != null)
                    root.transform.SetParent(parent, false);
                else if (position.HasValue)
                    root.transform.position = position.Value;
            }
            finally
            {
                Engine.EndSilent();
            }

            Engine.Awaken(root);
            return root;
        }

        private static GameObject CloneObject(GameObject source, Transform parent, Dictionary<object, object> map)
        {
            GameObject copy = new GameObject(source.name);
            map[source] = copy;

            if (!source.activeSelf)
                copy.SetActive(false);

            map[source.transform] = copy.transform;

            foreach (Component c in source.components)
                if (!(c is Transform) && !c.destroyed)
                    map[c] = copy.AddComponent(c.GetType());

            if (parent != null)
                copy.transform.SetParent(parent, false);

            foreach (Transform child in source.transform.children)
                CloneObject(child.gameObject, copy.transform, map);

            return copy;
        }
    }
}
