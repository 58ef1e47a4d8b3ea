// A stand-in for Unity's JsonUtility, not Unity itself: it walks the fields that Unity serializes
// and hands the JSON text to System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToNode(obj).ToJsonString();

        public static T FromJson<T>(string json) => (T)FromNode(JsonNode.Parse(json), typeof(T));

        /// <summary>
        /// A null string or a null serializable-class field becomes JSON null here, whereas Unity
        /// writes an empty string or an object of default values.
        /// </summary>
        private static JsonNode ToNode(object value) => value switch
        {
            null => null,
            string or bool or Enum or int or float => JsonSerializer.SerializeToNode(value, value.GetType()),
            IList list => new JsonArray(list.Cast<object>().Select(ToNode).ToArray()),
            _ => new JsonObject(Engine.Serialized(value.GetType()).Select(field => new KeyValuePair<string, JsonNode>(field.Name, ToNode(field.GetValue(value)))))
        };

        /// <summary>Objects are made without running their constructors, as Unity does.</summary>
        private static object FromNode(JsonNode node, Type type)
        {
            switch (node)
            {
                case null:
                    return null;
                case JsonArray array when type.IsArray:
                    var items = Array.CreateInstance(type.GetElementType(), array.Count);
                    for (int i = 0; i < array.Count; i++) items.SetValue(FromNode(array[i], type.GetElementType()), i);
                    return items;
                case JsonArray array:
                    var list = (IList)Activator.CreateInstance(type);
                    foreach (var item in array) list.Add(FromNode(item, type.GetGenericArguments()[0]));
                    return list;
                case JsonObject fields:
                    var obj = RuntimeHelpers.GetUninitializedObject(type);
                    foreach (var field in Engine.Serialized(type))
                        if (fields.TryGetPropertyValue(field.Name, out var child)) field.SetValue(obj, FromNode(child, field.FieldType));
                    return obj;
                default:
                    return node.Deserialize(type);
            }
        }
    }
}
