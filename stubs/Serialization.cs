// Stand-in for the Unity engine: which fields Unity serializes, and Instantiate's clone made from them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();

        void OnAfterDeserialize();
    }

    // Unity's rules, shared by Instantiate, AddComponent / CreateInstance and JsonUtility.
    internal static class SerializedFields
    {
        // Unity nests serialized classes at most this deep.
        private const int MaxDepth = 10;

        private const BindingFlags DeclaredFields =
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        // The serialized fields of a type and its bases, up to the engine's own object classes. A script's
        // field counts when it is public or [SerializeField]; an engine class's state counts in full.
        internal static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out FieldInfo[] fields))
                return fields;
            List<FieldInfo> found = new List<FieldInfo>();
            for (Type current = type; current != null && !IsBoundary(current); current = current.BaseType)
            {
                foreach (FieldInfo field in current.GetFields(DeclaredFields))
                {
                    if (IsSerialized(field))
                        found.Add(field);
                }
            }
            fields = found.ToArray();
            fieldCache[type] = fields;
            return fields;
        }

        private static bool IsSerialized(FieldInfo field)
        {
            if (field.IsStatic || field.IsLiteral || field.IsDefined(typeof(NonSerializedAttribute), false))
                return false;
            if (!IsEngineType(field.DeclaringType))
            {
                if (field.IsInitOnly)
                    return false;
                if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), false))
                    return false;
            }
            return IsSerializable(field.FieldType, false);
        }

        private static bool IsSerializable(Type type, bool isElement)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
                return true;
            if (type.IsArray)
                return !isElement && type.GetArrayRank() == 1 && IsSerializable(type.GetElementType(), true);
            if (IsList(type))
                return !isElement && IsSerializable(type.GetGenericArguments()[0], true);
            if (typeof(Delegate).IsAssignableFrom(type) || type.IsInterface || type.IsAbstract || type.IsPointer)
                return false;
            if (IsEngineType(type))
                return true;
            return !IsSystemType(type) && type.IsDefined(typeof(SerializableAttribute), false);
        }

        // Where the field walk stops: the engine's object classes and the system's base classes.
        private static bool IsBoundary(Type type)
        {
            return type == typeof(object) || type == typeof(ValueType) || type == typeof(Object) ||
                type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour) ||
                type == typeof(ScriptableObject) || type == typeof(Transform) || IsSystemType(type);
        }

        private static bool IsEngineType(Type type) => type.Assembly == typeof(Object).Assembly;

        private static bool IsSystemType(Type type)
        {
            return type.Namespace != null && (type.Namespace == "System" || type.Namespace.StartsWith("System.", StringComparison.Ordinal));
        }

        private static bool IsList(Type type) => type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);

        // A new instance through the parameterless constructor (any visibility), so field initialisers run.
        internal static object Create(Type type)
        {
            if (type.IsValueType)
                return Activator.CreateInstance(type);
            ConstructorInfo constructor = type.GetConstructor(
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return constructor != null ? constructor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
        }

        // As Unity's serializer leaves a script: no null strings, arrays, lists or serialized classes.
        internal static void FillNulls(object target, int depth = 0)
        {
            foreach (FieldInfo field in Fields(target.GetType()))
            {
                if (IsEngineType(field.DeclaringType))
                    continue;
                Type type = field.FieldType;
                object value = field.GetValue(target);
                if (value == null)
                {
                    value = DefaultValue(type, depth);
                    if (value != null)
                        field.SetValue(target, value);
                }
                else if (IsScriptData(type) && depth < MaxDepth)
                {
                    FillNulls(value, depth + 1);
                    if (type.IsValueType)
                        field.SetValue(target, value);
                }
            }
        }

        private static bool IsScriptData(Type type)
        {
            return !IsEngineType(type) && !type.IsPrimitive && !type.IsEnum && type != typeof(string) &&
                !typeof(Object).IsAssignableFrom(type) && !type.IsArray && !IsList(type);
        }

        private static object DefaultValue(Type type, int depth)
        {
            if (type == typeof(string))
                return "";
            if (type.IsArray)
                return Array.CreateInstance(type.GetElementType(), 0);
            if (IsList(type))
                return Activator.CreateInstance(type);
            if (typeof(Object).IsAssignableFrom(type) || type.IsValueType || depth >= MaxDepth)
                return null;
            if (IsEngineType(type))
            {
                bool hasDefaultConstructor = type.GetConstructor(
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
                return hasDefaultConstructor ? Create(type) : null;
            }
            object created = Create(type);
            FillNulls(created, depth + 1);
            return created;
        }

        // Copies the serialized fields of source into target: objects inside the clone are remapped
        // through map, other objects shared, and everything else copied deeply.
        internal static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (FieldInfo field in Fields(source.GetType()))
                field.SetValue(target, CloneValue(field.GetValue(source), map, depth));
        }

        private static object CloneValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null || value is string)
                return value;
            if (value is Object obj)
                return map.TryGetValue(obj, out Object mapped) ? mapped : obj;
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum)
                return value;
            if (depth >= MaxDepth)
                return type.IsValueType ? value : null;

            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                    copy.SetValue(CloneValue(array.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (IsList(type))
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                    copy.Add(CloneValue(item, map, depth + 1));
                return copy;
            }
            if (type.IsValueType)
            {
                // value is already a boxed copy; only its serialized fields need deep copies.
                CopyFields(value, value, map, depth + 1);
                return value;
            }

            object clone = Create(type);
            (value as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            CopyFields(value, clone, map, depth + 1);
            (clone as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            return clone;
        }
    }

    // Instantiate: the whole hierarchy is created and filled in first, then it wakes (Awake / OnEnable).
    internal static class Cloner
    {
        internal static Object Instantiate(Object original, Transform parent, bool placed, Vector3 position, Quaternion rotation)
        {
            if (original == null)
                throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ScriptableObject scriptableObject)
                return CloneScriptableObject(scriptableObject);
            GameObject source = original is Component component ? component.gameObject : original as GameObject;
            // Any Object that is not a GameObject, a Component or a ScriptableObject, such as a
            // material or a mesh, throws here, unlike Unity, whose Instantiate clones those too.
            if (source == null)
                throw new ArgumentException($"Instantiate cannot clone a {original.GetType().Name}.");

            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            Engine.BeginDefer();
            try
            {
                List<Component> sources = new List<Component>();
                GameObject copy = CloneHierarchy(source.transform, map, sources);
                foreach (Component from in sources)
                    CopyState(from, (Component)map[from], map);

                Transform transform = copy.transform;
                if (parent != null)
                    transform.SetParent(parent, false);
                if (placed)
                {
                    transform.position = position;
                    transform.rotation = rotation;
                }
                else if (parent == null)
                {
                    transform.localPosition = source.transform.position;
                    transform.localRotation = source.transform.rotation;
                }
                copy.name = source.name + "(Clone)";
            }
            finally
            {
                Engine.EndDefer();
            }
            return map[original];
        }

        // New GameObjects with fresh components (constructors and field initialisers run), same local pose,
        // children in order. Field values are copied afterwards, once every copy exists to point at.
        private static GameObject CloneHierarchy(Transform from, Dictionary<Object, Object> map, List<Component> sources)
        {
            GameObject source = from.gameObject;
            GameObject copy = new GameObject(source.name) { layer = source.layer, tag = source.tag };
            copy.activeSelf = source.activeSelf;
            Transform to = copy.transform;
            to.localPosition = from.localPosition;
            to.localRotation = from.localRotation;
            to.localScale = from.localScale;
            map[source] = copy;
            map[from] = to;

            foreach (Component component in source.components)
            {
                if (component is Transform)
                    continue;
                Component clone = (Component)SerializedFields.Create(component.GetType());
                copy.Attach(clone);
                map[component] = clone;
                sources.Add(component);
            }
            foreach (Transform child in from.children)
                CloneHierarchy(child, map, sources).transform.SetParent(to, false);
            return copy;
        }

        private static void CopyState(Object from, Object to, Dictionary<Object, Object> map)
        {
            if (from is Behaviour behaviour)
                ((Behaviour)to).enabledValue = behaviour.enabledValue;
            (from as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            SerializedFields.CopyFields(from, to, map);
            SerializedFields.FillNulls(to);
            (to as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        private static ScriptableObject CloneScriptableObject(ScriptableObject original)
        {
            ScriptableObject copy = (ScriptableObject)SerializedFields.Create(original.GetType());
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance) { [original] = copy };
            CopyState(original, copy, map);
            copy.name = original.name + "(Clone)";
            copy.Initialize();
            return copy;
        }
    }
}
