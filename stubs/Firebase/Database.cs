// Stand-in for the Firebase SDK (a server and sign-in service that is not rebuilt here): the
// realtime database as one JSON tree, with its REST form.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using static Firebase.Database.FirebaseDatabase;

namespace Firebase.Database
{
    // Everything is in {"db": tree, "files": {path: base64}}, kept in memory or, with the setting
    // FIREBASE_FILE, in that file, which other processes (other devices) share.
    public class FirebaseDatabase
    {
        internal class Listener
        {
            public string path;
            public string json;
            public bool pending;
            public EventHandler<ValueChangedEventArgs> handler;
        }

        static FirebaseDatabase instance;
        static long lastPush;
        readonly string file = Environment.GetEnvironmentVariable("FIREBASE_FILE");
        internal readonly List<Listener> listeners = new List<Listener>();
        JObject state;
        DateTime stamp;

        static FirebaseDatabase()
        {
            Host.frame += () => instance?.sync();
        }

        FirebaseDatabase()
        {
            sync();
            if (state == null)
            {
                state = new JObject { ["db"] = parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json"))) };
            }
        }

        public static FirebaseDatabase DefaultInstance => instance ?? (instance = new FirebaseDatabase());
        public DatabaseReference RootReference => new DatabaseReference(string.Empty);

        // Tests: start again from the file or the seed.
        public static void reset()
        {
            instance?.listeners.Clear();
            instance = null;
        }

        // The REST API's GET: `path/.json?orderBy="child"&equalTo=..&startAt=..&endAt=..&limitToFirst=n&limitToLast=n`.
        public string rest(string pathAndQuery)
        {
            string[] parts = pathAndQuery.Split('?', '&');
            JToken node = read(segments(parts[0].Replace(".json", string.Empty)));
            Dictionary<string, JToken> query = parts.Skip(1).Select(p => p.Split('=', 2)).ToDictionary(p => p[0], p => parse(Uri.UnescapeDataString(p[1])));
            // Without orderBy, any other query parameters are ignored here, whereas the REST API
            // rejects them.
            if (!query.TryGetValue("orderBy", out JToken orderBy))
            {
                return node?.ToString(Formatting.None) ?? "null";
            }
            int against(string name, JToken value) => query.TryGetValue(name, out JToken bound) ? compare(value, bound) : 0;
            int limit(string name) => query.TryGetValue(name, out JToken n) ? (int)n : int.MaxValue;
            // orderBy is always read as a child name, and children lacking that child are dropped.
            // The REST API also accepts "$key", "$value" and "$priority", and it lists children
            // without the value first.
            return new JObject((node as JObject ?? new JObject()).Properties()
                .Select(p => (p, value: (p.Value as JObject)?[(string)orderBy]))
                .Where(x => x.value != null && against("equalTo", x.value) == 0 && against("startAt", x.value) >= 0 && against("endAt", x.value) <= 0)
                .OrderBy(x => x.value, Comparer<JToken>.Create(compare)).ThenBy(x => x.p.Name, StringComparer.Ordinal)
                .Select(x => x.p).Take(limit("limitToFirst")).TakeLast(limit("limitToLast"))).ToString(Formatting.None);
        }

        // As the REST API orders: false, true, numbers, strings (ordinal), objects.
        static int rank(JToken t) => !(t is JValue) ? 4 : t.Type == JTokenType.String ? 3 : t.Type == JTokenType.Boolean ? 1 : 2;

        static int compare(JToken a, JToken b) => rank(a) != rank(b) || rank(a) > 3 ? rank(a) - rank(b) : ((JValue)a).CompareTo((JValue)b);

        // Reads the file again when another process changed it.
        void sync()
        {
            try
            {
                if (File.Exists(file) && File.GetLastWriteTimeUtc(file) != stamp)
                {
                    stamp = File.GetLastWriteTimeUtc(file);
                    state = (JObject)parse(File.ReadAllText(file));
                    notify();
                }
            }
            catch (IOException)
            {
            }
        }

        // Each listener whose node changed hears its value in a later frame.
        internal void notify()
        {
            foreach (Listener listener in listeners.Where(l => !l.pending && json(l.path) != l.json).ToList())
            {
                listener.pending = true;
                Host.post(() =>
                {
                    listener.pending = false;
                    listener.json = json(listener.path);
                    try
                    {
                        if (listeners.Contains(listener))
                        {
                            listener.handler(new DatabaseReference(listener.path), new ValueChangedEventArgs { Snapshot = new DataSnapshot(key(listener.path), parse(listener.json)) });
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.Log(e);
                    }
                });
            }
        }

        string json(string path) => get(state, segments(path))?.ToString(Formatting.None) ?? "null";

        internal JToken read(string[] path)
        {
            sync();
            return get(state, path)?.DeepClone();
        }

        internal bool write(string[] path, JToken value)
        {
            sync();
            set(state, path, value);
            if (!string.IsNullOrEmpty(file))
            {
                // Stamped later than any stamp seen, so that the others notice.
                string tmp = file + Environment.ProcessId;
                File.WriteAllText(tmp, state.ToString(Formatting.None));
                DateTime now = DateTime.UtcNow;
                File.SetLastWriteTimeUtc(tmp, stamp = now > stamp ? now : stamp.AddTicks(1));
                File.Move(tmp, file, true);
            }
            notify();
            return true;
        }

        internal static Task<T> run<T>(Func<T> f)
        {
            try
            {
                return Task.FromResult(f());
            }
            catch (Exception e)
            {
                return Task.FromException<T>(e);
            }
        }

        internal static string[] split(string path) => path.Split('/', StringSplitOptions.RemoveEmptyEntries);

        internal static string[] segments(string path) => split("db/" + path);

        internal static string key(string path) => split(path).LastOrDefault();

        // Later keys sort after earlier ones.
        internal static string pushId()
        {
            lastPush = Math.Max(DateTime.UtcNow.Ticks, lastPush + 1);
            return "-" + lastPush.ToString("x15") + System.Random.Shared.Next(65536).ToString("x4");
        }

        internal static JToken parse(string text) => JToken.ReadFrom(new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None });

        internal static JToken token(object value) => value == null ? null : value is JToken t ? t.DeepClone() : JToken.FromObject(value);

        // Whole numbers come back as long.
        internal static object value(JToken t) => t is JValue v ? v.Type == JTokenType.Integer ? (long)v : v.Type == JTokenType.Float ? (double)v : v.Value : t;

        internal static JToken get(JToken node, IEnumerable<string> path)
        {
            foreach (string name in path)
            {
                node = (node as JObject)?[name];
            }
            return node;
        }

        // null removes the node and the parents it leaves empty.
        internal static void set(JObject root, string[] path, JToken value)
        {
            JObject node = root;
            foreach (string name in path[..^1])
            {
                node = node[name] as JObject ?? (JObject)(node[name] = new JObject());
            }
            if (value != null && value.Type != JTokenType.Null && !(value is JObject { Count: 0 }))
            {
                node[path[^1]] = value;
                return;
            }
            node.Remove(path[^1]);
            for (int i = path.Length - 1; i > 0 && get(root, path.Take(i)) is JObject { Count: 0 } empty; i--)
            {
                empty.Parent.Remove();
            }
        }
    }

    public class DatabaseReference
    {
        readonly string path;

        internal DatabaseReference(string path)
        {
            this.path = string.Join("/", split(path));
        }

        static FirebaseDatabase database => DefaultInstance;
        public string Key => key(path);

        public DatabaseReference Child(string child) => new DatabaseReference(path + "/" + child);

        public DatabaseReference Push() => Child(pushId());

        /// <summary>
        /// The returned task is already finished, and a failed write gives a faulted task; the
        /// SDK's tasks finish only when the server answers.
        /// </summary>
        public Task SetValueAsync(object value) => run(() => database.write(segments(path), token(value)));

        public Task<DataSnapshot> GetValueAsync() => Task.FromResult(new DataSnapshot(Key, database.read(segments(path))));

        // Fires on subscribing and on every change of the node.
        public event EventHandler<ValueChangedEventArgs> ValueChanged
        {
            add
            {
                database.listeners.Add(new Listener { path = path, handler = value });
                database.notify();
            }
            remove
            {
                database.listeners.RemoveAll(l => l.path == path && l.handler == value);
            }
        }

        /// <summary>
        /// Calls the function once with the current value and writes whatever it returns. The SDK
        /// may call it several times, first with a cached or null value, and retries when the node
        /// changes in the meantime.
        /// </summary>
        public Task<DataSnapshot> RunTransaction(Func<MutableData, TransactionResult> f) => run(() =>
        {
            MutableData data = new MutableData(new JObject(), new[] { "v" }) { Value = database.read(segments(path)) };
            database.write(segments(path), f(data).data.holder["v"]);
            return GetValueAsync().Result;
        });
    }

    public class DataSnapshot
    {
        readonly JToken node;

        internal DataSnapshot(string key, JToken node)
        {
            Key = key;
            this.node = node;
        }

        public string Key { get; }
        public object Value => value(node);
        public long ChildrenCount => (node as JObject)?.Count ?? 0;

        public bool HasChild(string path) => Child(path).Value != null;

        public DataSnapshot Child(string path) => new DataSnapshot(key(path), get(node, split(path)));
    }

    public class ValueChangedEventArgs : EventArgs
    {
        public DataSnapshot Snapshot { get; internal set; }
        /// <summary>
        /// Always null in this stub, which never reports errors such as denied permission, unlike
        /// the SDK.
        /// </summary>
        public DatabaseError DatabaseError => null;
    }

    /// <summary>
    /// Empty in this stub; the SDK's DatabaseError carries a code and a message.
    /// </summary>
    public class DatabaseError
    {
    }

    // The value at path in holder = {"v": the node's value}.
    public class MutableData
    {
        internal readonly JObject holder;
        readonly string[] path;

        internal MutableData(JObject holder, string[] path)
        {
            this.holder = holder;
            this.path = path;
        }

        public MutableData Child(string child) => new MutableData(holder, path.Concat(split(child)).ToArray());

        public object Value
        {
            get => value(get(holder, path));
            set => set(holder, path, token(value));
        }
    }

    public class TransactionResult
    {
        internal MutableData data;

        public static TransactionResult Success(MutableData data) => new TransactionResult { data = data };
    }
}
