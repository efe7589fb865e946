// Stand-in for the Firebase Realtime Database client: keeps a copy of the tree of the database
// server named by GAME_DATABASE, sends each write to it in order, takes in the other clients'
// writes at each frame, and raises the value and child events on the main loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase
{
    public sealed class FirebaseApp
    {
        public static FirebaseApp DefaultInstance { get; } = new FirebaseApp();
    }
}

namespace Firebase.Unity.Editor
{
    public static class FirebaseEditorExtensions
    {
        // The database address comes from GAME_DATABASE; the address given here changes nothing.
        public static void SetEditorDatabaseUrl(this FirebaseApp app, string url) { }
    }
}

namespace Firebase.Extensions
{
    public static class TaskExtension
    {
        // Runs the continuation on the main loop, between the steps of a frame.
        public static Task ContinueWithOnMainThread<T>(this Task<T> task, Action<Task<T>> continuation)
        {
            return task.ContinueWith(continuation, Engine.Scheduler);
        }
    }
}

namespace Firebase.Database
{
    public sealed class FirebaseDatabase
    {
        static FirebaseDatabase instance;
        static readonly HttpClient client = Loopback.Client();

        readonly string url;
        long seq = -1;
        internal object root;
        readonly Dictionary<string, Listeners> listeners = new Dictionary<string, Listeners>();
        readonly List<Action> pending = new List<Action>();

        internal sealed class Listeners
        {
            public readonly List<EventHandler<ValueChangedEventArgs>> value = new List<EventHandler<ValueChangedEventArgs>>();
            public readonly List<EventHandler<ChildChangedEventArgs>> added = new List<EventHandler<ChildChangedEventArgs>>();
            public readonly List<EventHandler<ChildChangedEventArgs>> removed = new List<EventHandler<ChildChangedEventArgs>>();
        }

        FirebaseDatabase()
        {
            url = Environment.GetEnvironmentVariable("GAME_DATABASE") ?? "http://127.0.0.1:7070/db/";
            Engine.Pump += Pump;
        }

        public static FirebaseDatabase DefaultInstance
        {
            get
            {
                if (instance == null)
                {
                    instance = new FirebaseDatabase();
                    // The first use blocks on an HTTP fetch of the whole tree, and a server that
                    // cannot be reached throws here; the Firebase client returns the instance at
                    // once and syncs in the background.
                    instance.Exchange(HttpMethod.Get, null);
                }
                return instance;
            }
        }

        public static void Reset()
        {
            instance = null;
        }

        public DatabaseReference RootReference { get { return new DatabaseReference(this, new string[0]); } }

        public DatabaseReference GetReference(string path)
        {
            return RootReference.Child(path);
        }

        void Pump()
        {
            Exchange(HttpMethod.Get, null);
            List<Action> events = pending.ToList();
            pending.Clear();
            foreach (Action raise in events) Engine.Guard(raise);
        }

        internal void Write(string[] path, object value)
        {
            var body = new MemoryStream();
            using (var w = new Utf8JsonWriter(body))
            {
                w.WriteStartObject();
                w.WriteString("p", string.Join("/", path));
                w.WritePropertyName("v");
                Tree.Write(w, Tree.Normalize(value));
                w.WriteEndObject();
            }
            Exchange(HttpMethod.Post, body.ToArray());
        }

        // Sends a write (or nothing) with the last change seen, and takes in every change since.
        void Exchange(HttpMethod method, byte[] body)
        {
            var request = new HttpRequestMessage(method, url + "?since=" + seq);
            if (body != null) request.Content = new ByteArrayContent(body);
            using HttpResponseMessage response = client.Send(request);
            using JsonDocument doc = JsonDocument.Parse(response.Content.ReadAsStream());
            JsonElement answer = doc.RootElement;
            if (answer.TryGetProperty("tree", out JsonElement tree))
            {
                object old = root;
                root = Tree.Read(tree);
                Changed(old, null);
            }
            else
            {
                foreach (JsonElement op in answer.GetProperty("ops").EnumerateArray())
                {
                    object old = root;
                    string[] path = Tree.Split(op.GetProperty("p").GetString());
                    root = Tree.Set(root, path, Tree.Read(op.GetProperty("v")));
                    Changed(old, path);
                }
            }
            seq = answer.GetProperty("seq").GetInt64();
        }

        // Queues the events of every listener whose value or children differ after a change at path
        // (null: anywhere).
        void Changed(object old, string[] path)
        {
            string changed = path == null ? null : string.Join("/", path);
            foreach (KeyValuePair<string, Listeners> pair in listeners.ToList())
            {
                string at = pair.Key;
                if (changed != null && !Related(at, changed)) continue;
                string[] atPath = Tree.Split(at);
                object before = Tree.Get(old, atPath), after = Tree.Get(root, atPath);
                if (Tree.Same(before, after)) continue;
                var snapshot = new DataSnapshot(atPath, after);
                foreach (var handler in pair.Value.value.ToList()) Raise(pair.Value.value, handler, new ValueChangedEventArgs(snapshot));
                foreach (string key in Tree.Keys(after).Except(Tree.Keys(before)).ToList())
                {
                    var child = new ChildChangedEventArgs(snapshot.Child(key));
                    foreach (var handler in pair.Value.added.ToList()) Raise(pair.Value.added, handler, child);
                }
                var gone = new DataSnapshot(atPath, before);
                foreach (string key in Tree.Keys(before).Except(Tree.Keys(after)).ToList())
                {
                    var child = new ChildChangedEventArgs(gone.Child(key));
                    foreach (var handler in pair.Value.removed.ToList()) Raise(pair.Value.removed, handler, child);
                }
            }
        }

        static bool Related(string a, string b)
        {
            return a == b || a.Length == 0 || b.Length == 0 || a.StartsWith(b + "/") || b.StartsWith(a + "/");
        }

        void Raise<T>(List<EventHandler<T>> list, EventHandler<T> handler, T args)
        {
            pending.Add(() =>
            {
                if (list.Contains(handler)) handler(this, args);
            });
        }

        internal void Listen<T>(string[] path, Func<Listeners, List<EventHandler<T>>> kind, EventHandler<T> handler, bool add)
        {
            string key = string.Join("/", path);
            if (!listeners.TryGetValue(key, out Listeners l)) listeners[key] = l = new Listeners();
            List<EventHandler<T>> list = kind(l);
            if (!add)
            {
                int last = list.LastIndexOf(handler);
                if (last >= 0) list.RemoveAt(last);
                return;
            }
            list.Add(handler);
            var snapshot = new DataSnapshot(path, Tree.Get(root, path));
            if (handler is EventHandler<ValueChangedEventArgs> value)
            {
                Raise(l.value, value, new ValueChangedEventArgs(snapshot));
            }
            else if ((object)list == l.added)
            {
                foreach (DataSnapshot child in snapshot.Children) Raise(l.added, (EventHandler<ChildChangedEventArgs>)(object)handler, new ChildChangedEventArgs(child));
            }
        }
    }

    public sealed class DatabaseReference
    {
        readonly FirebaseDatabase db;
        readonly string[] path;

        internal DatabaseReference(FirebaseDatabase db, string[] path)
        {
            this.db = db;
            this.path = path;
        }

        public DatabaseReference Child(string pathString)
        {
            if (pathString == null) throw new ArgumentNullException(nameof(pathString));
            // No path check is made, so keys with '.', '#', '$', '[' or ']' are accepted here,
            // where Firebase throws.
            return new DatabaseReference(db, path.Concat(Tree.Split(pathString)).ToArray());
        }

        /// <summary>
        /// The write is sent before this returns and the task is already complete, so a failed send
        /// throws from this call instead of faulting the task; in Firebase the task finishes when
        /// the server answers, and local listeners hear the change before that, while here they
        /// hear it only at a later pump.
        /// </summary>
        public Task SetValueAsync(object value)
        {
            db.Write(path, value);
            return Task.CompletedTask;
        }

        public Task RemoveValueAsync()
        {
            return SetValueAsync(null);
        }

        public Task<DataSnapshot> GetValueAsync()
        {
            // Answers from the local copy as of the last exchange without asking the server,
            // whereas Firebase fetches the current value.
            return Task.FromResult(new DataSnapshot(path, Tree.Get(db.root, path)));
        }

        public event EventHandler<ValueChangedEventArgs> ValueChanged
        {
            add { db.Listen(path, l => l.value, value, true); }
            remove { db.Listen(path, l => l.value, value, false); }
        }

        public event EventHandler<ChildChangedEventArgs> ChildAdded
        {
            add { db.Listen(path, l => l.added, value, true); }
            remove { db.Listen(path, l => l.added, value, false); }
        }

        public event EventHandler<ChildChangedEventArgs> ChildRemoved
        {
            add { db.Listen(path, l => l.removed, value, true); }
            remove { db.Listen(path, l => l.removed, value, false); }
        }
    }

    public sealed class DataSnapshot
    {
        readonly string[] path;
        readonly object value;

        internal DataSnapshot(string[] path, object value)
        {
            this.path = path;
            this.value = value;
        }

        public string Key { get { return path.Length == 0 ? null : path[path.Length - 1]; } }
        public object Value { get { return value; } }
        public long ChildrenCount { get { return Tree.Keys(value).Count(); } }

        public IEnumerable<DataSnapshot> Children
        {
            get { return Tree.Keys(value).Select(Child).ToList(); }
        }

        public DataSnapshot Child(string pathString)
        {
            string[] sub = Tree.Split(pathString);
            return new DataSnapshot(path.Concat(sub).ToArray(), Tree.Get(value, sub));
        }
    }

    public sealed class ValueChangedEventArgs : EventArgs
    {
        public ValueChangedEventArgs(DataSnapshot snapshot)
        {
            Snapshot = snapshot;
        }

        public DataSnapshot Snapshot { get; }
    }

    public sealed class ChildChangedEventArgs : EventArgs
    {
        public ChildChangedEventArgs(DataSnapshot snapshot)
        {
            Snapshot = snapshot;
        }

        public DataSnapshot Snapshot { get; }
    }
}
