// Stand-in for the Unity engine: JsonUtility, handing on to System.Text.Json over Unity's serialized fields.
using System;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions compact = CreateOptions(false);
        private static readonly JsonSerializerOptions pretty = CreateOptions(true);

        public static string ToJson(object obj, bool prettyPrint = false)
        {
            if (obj == null)
                return "";
            (obj as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            return JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? pretty : compact);
        }

        public static T FromJson<T>(string json)
        {
            // Malformed JSON raises System.Text.Json's JsonException here, whereas Unity's
            // JsonUtility.FromJson throws an ArgumentException ("JSON parse error").
            T result = JsonSerializer.Deserialize<T>(json, compact);
            (result as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            return result;
        }

        private static JsonSerializerOptions CreateOptions(bool indented)
        {
            return new JsonSerializerOptions
            {
                IncludeFields = true,
                WriteIndented = indented,
                NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
                TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { UseSerializedFields } }
            };
        }

        // Objects are written as Unity writes them: their serialized fields, no properties.
        private static void UseSerializedFields(JsonTypeInfo typeInfo)
        {
            if (typeInfo.Kind != JsonTypeInfoKind.Object)
                return;
            typeInfo.Properties.Clear();
            foreach (FieldInfo field in SerializedFields.Fields(typeInfo.Type))
            {
                JsonPropertyInfo property = typeInfo.CreateJsonPropertyInfo(field.FieldType, field.Name);
                property.Get = field.GetValue;
                property.Set = field.SetValue;
                typeInfo.Properties.Add(property);
            }
        }
    }
}
