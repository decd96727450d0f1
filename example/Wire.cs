using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Sytatia.Example
{
    /// <summary>
    /// Sets a serialized field the way a scene or asset file would: by name, private or public,
    /// declared on the object's class or any base class. A dotted path ("lightSwing.audioClips")
    /// reaches into a nested serialized class. Structs come back as the changed copy.
    /// </summary>
    public static class Wire
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public |
            BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static T Set<T>(T target, string path, object value)
        {
            object boxed = target;
            object owner = boxed;
            string[] names = path.Split('.');

            for (int i = 0; i < names.Length - 1; i++)
                owner = Find(owner, names[i]).GetValue(owner);

            FieldInfo field = Find(owner, names[names.Length - 1]);
            if (value != null && !field.FieldType.IsInstanceOfType(value) && value is IConvertible)
                value = Convert.ChangeType(value, field.FieldType);

            field.SetValue(owner, value);
            return (T)boxed;
        }

        /// <summary>
        /// Appends a new element to a serialized list or array (its element class may be private),
        /// with the given fields set, and returns it.
        /// </summary>
        public static object Add(object target, string path, params (string field, object value)[] fields)
        {
            FieldInfo listField = Find(target, path);
            Type type = listField.FieldType;
            Type elementType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
            object element = Activator.CreateInstance(elementType, nonPublic: true);
            foreach (var (field, value) in fields)
                element = Set(element, field, value);

            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
            if (listField.GetValue(target) is IEnumerable existing)
                foreach (object item in existing)
                    list.Add(item);
            list.Add(element);

            if (type.IsArray)
            {
                Array array = Array.CreateInstance(elementType, list.Count);
                list.CopyTo(array, 0);
                listField.SetValue(target, array);
            }
            else
            {
                listField.SetValue(target, list);
            }

            return element;
        }

        static FieldInfo Find(object owner, string name)
        {
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, Fields);
                if (field != null)
                    return field;
            }

            throw new MissingFieldException(owner.GetType().Name, name);
        }
    }
}
