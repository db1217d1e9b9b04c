// Stand-in for Unity's JsonUtility, with the engine's rules: public and [SerializeField] fields of
// [Serializable] classes and structs, lists, arrays and nesting; unknown keys ignored, missing ones left
// at their defaults; empty text gives null. Parsing and writing are handed to System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) { return ToJson(obj, false); }
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return string.Empty;
            var stream = new MemoryStream();
            using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint }))
                WriteObject(w, obj, obj.GetType());
            return System.Text.Encoding.UTF8.GetString(stream.ToArray());
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            JsonDocument doc;
            try { doc = JsonDocument.Parse(json); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message); }
            using (doc)
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
                return ReadValue(doc.RootElement, type);
            }
        }

        static IEnumerable<FieldInfo> Fields(Type t)
        {
            var chain = new List<Type>();
            for (Type b = t; b != null && b != typeof(object) && b != typeof(ValueType); b = b.BaseType) chain.Insert(0, b);
            foreach (Type b in chain)
                foreach (FieldInfo f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && Serializable(f.FieldType))
                        yield return f;
        }

        static Type ElementType(Type t)
        {
            if (t.IsArray) return t.GetElementType();
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return t.GetGenericArguments()[0];
            return null;
        }

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            Type e = ElementType(t);
            if (e != null) return ElementType(e) == null && Serializable(e);
            // The math structs in these stubs have no [Serializable] attribute. Fields of type
            // Vector3, Color, Quaternion and the like are therefore left out of the JSON here,
            // while Unity reads and writes them as objects of their components.
            return t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(t) && !t.IsGenericType;
        }

        static void WriteObject(Utf8JsonWriter w, object obj, Type t)
        {
            w.WriteStartObject();
            foreach (FieldInfo f in Fields(t))
            {
                w.WritePropertyName(f.Name);
                WriteValue(w, f.GetValue(obj), f.FieldType);
            }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, object v, Type t)
        {
            if (t == typeof(string)) w.WriteStringValue((string)v ?? string.Empty);
            else if (t == typeof(bool)) w.WriteBooleanValue((bool)v);
            else if (t.IsEnum) w.WriteNumberValue(Convert.ToInt64(v));
            else if (t == typeof(float)) w.WriteNumberValue((float)v);
            else if (t == typeof(double)) w.WriteNumberValue((double)v);
            else if (t.IsPrimitive) w.WriteNumberValue(Convert.ToDecimal(v));
            else if (ElementType(t) is Type e)
            {
                w.WriteStartArray();
                if (v != null) foreach (object item in (IEnumerable)v) WriteValue(w, item, e);
                w.WriteEndArray();
            }
            else WriteObject(w, v ?? Activator.CreateInstance(t), t);
        }

        static object ReadValue(JsonElement el, Type t)
        {
            if (t == typeof(string)) return el.ValueKind == JsonValueKind.String ? el.GetString() : el.ValueKind == JsonValueKind.Null ? null : el.GetRawText();
            if (t == typeof(bool)) return el.ValueKind == JsonValueKind.True || (el.ValueKind == JsonValueKind.Number && el.GetDouble() != 0);
            if (t.IsEnum) return Enum.ToObject(t, el.ValueKind == JsonValueKind.Number ? el.GetInt64() : 0);
            if (t.IsPrimitive) return el.ValueKind == JsonValueKind.Number ? Convert.ChangeType(el.GetDouble(), t) : Activator.CreateInstance(t);
            if (ElementType(t) is Type e)
            {
                var items = el.ValueKind == JsonValueKind.Array ? el.EnumerateArray().Select(x => ReadValue(x, e)).ToList() : new List<object>();
                if (t.IsArray)
                {
                    Array arr = Array.CreateInstance(e, items.Count);
                    for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
                    return arr;
                }
                var list = (IList)Activator.CreateInstance(t);
                foreach (object item in items) list.Add(item);
                return list;
            }
            object obj = Activator.CreateInstance(t, true);
            if (el.ValueKind != JsonValueKind.Object) return obj;
            foreach (FieldInfo f in Fields(t))
                if (el.TryGetProperty(f.Name, out JsonElement value)) f.SetValue(obj, ReadValue(value, f.FieldType));
            return obj;
        }
    }
}
