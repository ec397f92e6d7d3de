// Stand-in for Unity's UnityEngine.JsonUtility (engine not available here): public fields and
// [SerializeField] fields of [Serializable] types, lists and arrays, in Unity's JSON layout.
// Reading goes through System.Text.Json's document model.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions Plain = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return string.Empty;
            var sb = new StringBuilder();
            WriteValue(sb, obj, obj.GetType(), prettyPrint, 0);
            return sb.ToString();
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            object target = Activator.CreateInstance(type, true);
            FromJsonOverwrite(json, target);
            return target;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            if (string.IsNullOrEmpty(json)) return;
            JsonDocument doc;
            try { doc = JsonDocument.Parse(json); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message); }
            using (doc)
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
                Fill(objectToOverwrite, doc.RootElement);
            }
        }

        // Serialized fields, base class first: public or [SerializeField], not readonly or [NonSerialized].
        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            var chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
            foreach (Type t in chain)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true))
                        && Supported(f.FieldType) && !typeof(Object).IsAssignableFrom(f.FieldType))
                        yield return f;
        }

        private static Type ElementType(Type t) =>
            t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        private static bool Supported(Type t)
        {
            Type element = ElementType(t);
            if (element != null) return ElementType(element) == null && Supported(element);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || (t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract);
        }

        private static void WriteValue(StringBuilder sb, object value, Type type, bool pretty, int depth)
        {
            Type element = ElementType(type);
            if (type == typeof(string) || type == typeof(char))
            {
                sb.Append(JsonSerializer.Serialize(value?.ToString() ?? "", Plain));
            }
            else if (type == typeof(bool)) sb.Append((bool)value ? "true" : "false");
            else if (type == typeof(float) || type == typeof(double))
            {
                string s = type == typeof(float) ? ((float)value).ToString("R", CultureInfo.InvariantCulture) : ((double)value).ToString("R", CultureInfo.InvariantCulture);
                sb.Append(s.IndexOfAny(new[] { '.', 'E', 'N', 'I' }) < 0 ? s + ".0" : s);
            }
            else if (type.IsPrimitive || type.IsEnum) sb.Append(Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
            else if (element != null)
            {
                sb.Append('[');
                int i = 0;
                foreach (object item in (IEnumerable)value ?? new object[0])
                {
                    if (i++ > 0) sb.Append(',');
                    NewLine(sb, pretty, depth + 1);
                    WriteValue(sb, item, element, pretty, depth + 1);
                }
                if (i > 0) NewLine(sb, pretty, depth);
                sb.Append(']');
            }
            else
            {
                // A null object is written with its defaults, as Unity does.
                value = value ?? Activator.CreateInstance(type, true);
                sb.Append('{');
                bool first = true;
                foreach (FieldInfo f in Fields(type))
                {
                    if (!first) sb.Append(',');
                    first = false;
                    NewLine(sb, pretty, depth + 1);
                    sb.Append(JsonSerializer.Serialize(f.Name, Plain)).Append(pretty ? ": " : ":");
                    WriteValue(sb, f.GetValue(value), f.FieldType, pretty, depth + 1);
                }
                if (!first) NewLine(sb, pretty, depth);
                sb.Append('}');
            }
        }

        private static void NewLine(StringBuilder sb, bool pretty, int depth)
        {
            if (pretty) sb.Append('\n').Append(' ', depth * 4);
        }

        private static void Fill(object target, JsonElement map)
        {
            foreach (FieldInfo f in Fields(target.GetType()))
                if (map.TryGetProperty(f.Name, out JsonElement node) && Read(node, f.FieldType, f.GetValue(target), out object value))
                    f.SetValue(target, value);
        }

        // A value of the wrong kind leaves the field as it was.
        private static bool Read(JsonElement node, Type type, object existing, out object value)
        {
            value = null;
            JsonValueKind kind = node.ValueKind;
            Type element = ElementType(type);
            if (element != null)
            {
                if (kind != JsonValueKind.Array) return false;
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
                foreach (JsonElement item in node.EnumerateArray())
                    list.Add(Read(item, element, null, out object v) ? v
                        : element.IsValueType ? Activator.CreateInstance(element) : element == typeof(string) ? "" : null);
                if (!type.IsArray) { value = list; return true; }
                Array array = Array.CreateInstance(element, list.Count);
                list.CopyTo(array, 0);
                value = array;
                return true;
            }
            string text = kind == JsonValueKind.String ? node.GetString()
                : kind == JsonValueKind.Number || kind == JsonValueKind.True || kind == JsonValueKind.False ? node.GetRawText() : null;
            if (type == typeof(string)) { value = text; return text != null; }
            if (type == typeof(bool))
            {
                if (kind == JsonValueKind.True || kind == JsonValueKind.False) value = node.GetBoolean();
                else if (kind == JsonValueKind.Number) value = text != "0";
                return value != null;
            }
            if (type.IsPrimitive || type.IsEnum)
            {
                if (text == null) return false;
                Type numberType = type.IsEnum ? Enum.GetUnderlyingType(type) : type;
                try
                {
                    object number = numberType == typeof(char) ? (text.Length > 0 ? text[0] : '\0')
                        : numberType == typeof(float) || numberType == typeof(double)
                            ? Convert.ChangeType(double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture), numberType, CultureInfo.InvariantCulture)
                            : Convert.ChangeType(decimal.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture), numberType, CultureInfo.InvariantCulture);
                    value = type.IsEnum ? Enum.ToObject(type, number) : number;
                    return true;
                }
                catch (Exception e) when (e is FormatException || e is OverflowException) { return false; }
            }
            if (kind != JsonValueKind.Object) return false;
            value = existing ?? Activator.CreateInstance(type, true);
            Fill(value, node);
            return true;
        }
    }
}
