// Stand-in for MiniJSON (MiniJSON.Json): parsing handed on to System.Text.Json; values come back as
// Dictionary<string,object>, List<object>, string, long, double, bool or null, as MiniJSON gives them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace MiniJSON
{
    public static class Json
    {
        // Reads the first JSON value and ignores what follows (e.g. zero padding); null on bad input.
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            try
            {
                Utf8JsonReader reader = new Utf8JsonReader(Encoding.UTF8.GetBytes(json.TrimEnd('\0')),
                    new JsonReaderOptions { AllowMultipleValues = true });
                using (JsonDocument doc = JsonDocument.ParseValue(ref reader)) return ToObject(doc.RootElement);
            }
            catch (Exception) { return null; }
        }

        static object ToObject(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    Dictionary<string, object> d = new Dictionary<string, object>();
                    foreach (JsonProperty p in e.EnumerateObject()) d[p.Name] = ToObject(p.Value);
                    return d;
                case JsonValueKind.Array:
                    List<object> l = new List<object>();
                    foreach (JsonElement i in e.EnumerateArray()) l.Add(ToObject(i));
                    return l;
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number:
                    string raw = e.GetRawText();
                    long n;
                    // An integer too large for a long, or one written with an exponent such as
                    // 1e5, comes back as a double here; MiniJSON parses any number without a '.'
                    // as a long and gives 0 when that fails.
                    if (raw.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && e.TryGetInt64(out n)) return n;
                    return e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }

        public static string Serialize(object obj)
        {
            StringBuilder b = new StringBuilder();
            Write(b, obj);
            return b.ToString();
        }

        static void Write(StringBuilder b, object v)
        {
            if (v == null) b.Append("null");
            else if (v is string || v is char) WriteString(b, v.ToString());
            else if (v is bool) b.Append((bool)v ? "true" : "false");
            else if (v is IDictionary)
            {
                IDictionary d = (IDictionary)v;
                bool first = true;
                b.Append('{');
                foreach (object k in d.Keys)
                {
                    if (!first) b.Append(',');
                    WriteString(b, k.ToString());
                    b.Append(':');
                    Write(b, d[k]);
                    first = false;
                }
                b.Append('}');
            }
            else if (v is IList)
            {
                bool first = true;
                b.Append('[');
                foreach (object i in (IList)v)
                {
                    if (!first) b.Append(',');
                    Write(b, i);
                    first = false;
                }
                b.Append(']');
            }
            else if (v is float) b.Append(((float)v).ToString("R", CultureInfo.InvariantCulture));
            else if (v is double || v is decimal) b.Append(Convert.ToDouble(v).ToString("R", CultureInfo.InvariantCulture));
            else if (v is int || v is long || v is uint || v is ulong || v is short || v is ushort || v is byte || v is sbyte)
                b.Append(Convert.ToString(v, CultureInfo.InvariantCulture));
            else WriteString(b, v.ToString());
        }

        static void WriteString(StringBuilder b, string s)
        {
            b.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': b.Append("\\\""); break;
                    case '\\': b.Append("\\\\"); break;
                    case '\b': b.Append("\\b"); break;
                    case '\f': b.Append("\\f"); break;
                    case '\n': b.Append("\\n"); break;
                    case '\r': b.Append("\\r"); break;
                    case '\t': b.Append("\\t"); break;
                    default:
                        if (c >= 32 && c <= 126) b.Append(c);
                        else b.Append("\\u").Append(((int)c).ToString("x4"));
                        break;
                }
            }
            b.Append('"');
        }
    }
}
