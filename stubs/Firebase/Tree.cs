// Stand-in for the Firebase Realtime Database: the JSON tree shared by the client library and the
// database server. Nodes are dictionaries that are never changed once made: a write copies the path.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;

namespace Firebase.Database
{
    public static class Tree
    {
        public static string[] Split(string path)
        {
            return path.Split('/', StringSplitOptions.RemoveEmptyEntries);
        }

        public static object Get(object root, string[] path)
        {
            object node = root;
            foreach (string key in path)
            {
                if (!(node is Dictionary<string, object> d) || !d.TryGetValue(key, out node)) return null;
            }
            return node;
        }

        // Returns a new root with value at path; null deletes, and emptied nodes vanish.
        public static object Set(object root, string[] path, object value, int depth = 0)
        {
            if (depth == path.Length) return Normalize(value);
            var node = root is Dictionary<string, object> d ? new Dictionary<string, object>(d) : new Dictionary<string, object>();
            node.TryGetValue(path[depth], out object child);
            object updated = Set(child, path, value, depth + 1);
            if (updated == null) node.Remove(path[depth]);
            else node[path[depth]] = updated;
            return node.Count == 0 ? null : node;
        }

        public static object Normalize(object value)
        {
            switch (value)
            {
                case null: return null;
                case string s: return s;
                case bool b: return b;
                case int i: return (long)i;
                case long l: return l;
                case float f: return Number(f);
                case double d: return Number(d);
                case Dictionary<string, object> node:
                    var copy = new Dictionary<string, object>();
                    foreach (KeyValuePair<string, object> pair in node)
                    {
                        object v = Normalize(pair.Value);
                        if (v != null) copy[pair.Key] = v;
                    }
                    return copy.Count == 0 ? null : copy;
                // Lists and any other types end up here as text, whereas the Firebase client
                // stores a list as a node keyed 0, 1, 2 and so on.
                default: return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        static object Number(double d)
        {
            return Math.Floor(d) == d && Math.Abs(d) < 1e15 ? (object)(long)d : d;
        }

        public static bool Same(object a, object b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (a is Dictionary<string, object> x && b is Dictionary<string, object> y)
            {
                return x.Count == y.Count && x.All(p => y.TryGetValue(p.Key, out object v) && Same(p.Value, v));
            }
            return a != null && a.Equals(b);
        }

        // Firebase's order: keys that are whole numbers first, by number, then the others by text.
        public static IEnumerable<string> Keys(object node)
        {
            if (!(node is Dictionary<string, object> d)) return Enumerable.Empty<string>();
            return d.Keys.OrderBy(k => long.TryParse(k, out _) ? 0 : 1)
                .ThenBy(k => long.TryParse(k, out long n) ? n : 0)
                .ThenBy(k => k, StringComparer.Ordinal);
        }

        public static void Write(Utf8JsonWriter w, object value)
        {
            switch (value)
            {
                case null: w.WriteNullValue(); break;
                case string s: w.WriteStringValue(s); break;
                case bool b: w.WriteBooleanValue(b); break;
                case long l: w.WriteNumberValue(l); break;
                case double d: w.WriteNumberValue(d); break;
                case Dictionary<string, object> node:
                    w.WriteStartObject();
                    foreach (KeyValuePair<string, object> pair in node)
                    {
                        w.WritePropertyName(pair.Key);
                        Write(w, pair.Value);
                    }
                    w.WriteEndObject();
                    break;
            }
        }

        public static object Read(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                case JsonValueKind.Number: return e.TryGetInt64(out long l) ? l : (object)e.GetDouble();
                case JsonValueKind.Object:
                    var node = new Dictionary<string, object>();
                    foreach (JsonProperty p in e.EnumerateObject()) node[p.Name] = Read(p.Value);
                    return node.Count == 0 ? null : node;
                default: return null;
            }
        }
    }
}
