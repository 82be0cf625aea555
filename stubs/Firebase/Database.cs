// Stand-in for the Firebase SDK (a server and sign-in service that is not rebuilt here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using static Firebase.Database.FirebaseDatabase;

namespace Firebase.Database;

// All in {"db":tree,"files":{path:base64}}, kept in memory or in the file FIREBASE_FILE.
public class FirebaseDatabase
{
    internal class L
    {
        public string p, s;
        public EventHandler<ValueChangedEventArgs> h;
    }

    static FirebaseDatabase inst;
    static long seq;
    readonly string file = Environment.GetEnvironmentVariable("FIREBASE_FILE");
    internal readonly List<L> ls = new();
    JObject st;
    DateTime stamp;

    static FirebaseDatabase() => Host.frame += () => inst?.sync();

    FirebaseDatabase()
    {
        sync();
        st ??= new JObject { ["db"] = parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json"))) };
    }

    public static FirebaseDatabase DefaultInstance => inst ??= new();
    public DatabaseReference RootReference => new("");

    // Tests: start again from the file or the seed.
    public static void reset()
    {
        inst?.ls.Clear();
        inst = null;
    }

    // The REST API's GET.
    public string rest(string pathAndQuery)
    {
        var a = pathAndQuery.Split('?', '&');
        var n = read(segs(a[0].Replace(".json", "")));
        var q = a.Skip(1).Select(y => y.Split('=', 2)).ToDictionary(x => x[0], x => parse(Uri.UnescapeDataString(x[^1])));
        int c(string k, JToken v) => q.TryGetValue(k, out var e) ? cmp(v, e) : 0;
        int lim(string k) => q.TryGetValue(k, out var e) ? (int)e : int.MaxValue;
        return !q.TryGetValue("orderBy", out var o) ? n?.ToString(Formatting.None) ?? "null"
            : new JObject((n as JObject ?? new()).Properties().Select(p => (p, v: (p.Value as JObject)?[(string)o]))
                .Where(x => x.v != null && c("equalTo", x.v) == 0 && c("startAt", x.v) >= 0 && c("endAt", x.v) <= 0)
                .OrderBy(x => x.v, Comparer<JToken>.Create(cmp)).ThenBy(x => x.p.Name, StringComparer.Ordinal)
                .Select(x => x.p).Take(lim("limitToFirst")).TakeLast(lim("limitToLast"))).ToString(Formatting.None);
    }

    static int rank(JToken t) => !(t is JValue) ? 4 : t.Type == JTokenType.String ? 3 : t.Type == JTokenType.Boolean ? 1 : 2;

    static int cmp(JToken a, JToken b) => rank(a) != rank(b) || rank(a) > 3 ? rank(a) - rank(b) : ((JValue)a).CompareTo((JValue)b);

    void sync()
    {
        try
        {
            if (File.Exists(file) && File.GetLastWriteTimeUtc(file) is var t && t != stamp)
            {
                st = (JObject)parse(File.ReadAllText(file));
                stamp = t;
                notify();
            }
        }
        catch
        {
        }
    }

    internal void notify()
    {
        foreach (var l in ls.ToArray())
        {
            var s = get(st, segs(l.p))?.ToString(Formatting.None) ?? "null";
            if (s != l.s)
            {
                l.s = s;
                Host.post(() =>
                {
                    try
                    {
                        if (ls.Contains(l))
                        {
                            l.h(new DatabaseReference(l.p), new() { Snapshot = new(key(l.p), parse(s)) });
                        }
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine(e);
                    }
                });
            }
        }
    }

    internal JToken read(string[] s)
    {
        sync();
        return get(st, s)?.DeepClone();
    }

    internal bool write(string[] s, JToken v)
    {
        sync();
        set(st, s, v);
        if (file is { Length: > 0 })
        {
            // Later than any stamp seen, so that others notice.
            var tmp = file + Environment.ProcessId;
            File.WriteAllText(tmp, st.ToString(Formatting.None));
            var t = DateTime.UtcNow;
            File.SetLastWriteTimeUtc(tmp, stamp = t > stamp ? t : stamp.AddTicks(1));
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

    internal static string[] split(string p) => p.Split('/', StringSplitOptions.RemoveEmptyEntries);

    internal static string[] segs(string p) => split("db/" + p);

    internal static string key(string p) => split(p).LastOrDefault();

    internal static string pushId() => "-" + (seq = Math.Max(DateTime.UtcNow.Ticks, seq + 1)).ToString("x15") + System.Random.Shared.Next(65536).ToString("x4");

    internal static JToken parse(string s) => JToken.ReadFrom(new JsonTextReader(new StringReader(s)) { DateParseHandling = DateParseHandling.None });

    internal static JToken tok(object v) => v == null ? null : v is JToken t ? t.DeepClone() : JToken.FromObject(v);

    internal static object val(JToken t) => t is JValue v ? v.Type == JTokenType.Integer ? (long)v : v.Type == JTokenType.Float ? (double)v : v.Value : t;

    internal static JToken get(JToken t, IEnumerable<string> s)
    {
        foreach (var k in s)
        {
            t = (t as JObject)?[k];
        }
        return t;
    }

    // null removes the node and the parents it leaves empty.
    internal static void set(JObject r, string[] s, JToken v)
    {
        var o = r;
        foreach (var k in s[..^1])
        {
            o = o[k] as JObject ?? (JObject)(o[k] = new JObject());
        }
        if (v != null && v.Type != JTokenType.Null && !(v is JObject { Count: 0 }))
        {
            o[s[^1]] = v;
            return;
        }
        o.Remove(s[^1]);
        for (int i = s.Length - 1; i > 0 && get(r, s.Take(i)) is JObject { Count: 0 } e; i--)
        {
            e.Parent.Remove();
        }
    }
}

public class DatabaseReference
{
    readonly string p;

    internal DatabaseReference(string p) => this.p = string.Join("/", split(p));

    static FirebaseDatabase D => DefaultInstance;
    public string Key => key(p);

    public DatabaseReference Child(string path) => new(p + "/" + path);

    public DatabaseReference Push() => Child(pushId());

    public Task SetValueAsync(object value) => run(() => D.write(segs(p), tok(value)));

    public Task<DataSnapshot> GetValueAsync() => Task.FromResult(new DataSnapshot(Key, D.read(segs(p))));

    public event EventHandler<ValueChangedEventArgs> ValueChanged
    {
        add
        {
            D.ls.Add(new() { p = p, h = value });
            D.notify();
        }
        remove => D.ls.RemoveAll(l => l.p == p && l.h == value);
    }

    public Task<DataSnapshot> RunTransaction(Func<MutableData, TransactionResult> f) => run(() =>
    {
        var m = new MutableData(new(), new[] { "v" }) { Value = D.read(segs(p)) };
        D.write(segs(p), f(m).d.r["v"]);
        return GetValueAsync().Result;
    });
}

public class DataSnapshot
{
    readonly JToken t;

    internal DataSnapshot(string k, JToken t) => (Key, this.t) = (k, t);

    public string Key { get; }
    public object Value => val(t);
    public long ChildrenCount => (t as JObject)?.Count ?? 0;

    public bool HasChild(string path) => Child(path).Value != null;

    public DataSnapshot Child(string path) => new(key(path), get(t, split(path)));
}

public class ValueChangedEventArgs : EventArgs
{
    public DataSnapshot Snapshot { get; internal set; }
    public DatabaseError DatabaseError => null;
}

public class DatabaseError
{
}

// Path s in the holder r = {"v": value}.
public class MutableData
{
    internal readonly JObject r;
    readonly string[] s;

    internal MutableData(JObject r, string[] s) => (this.r, this.s) = (r, s);

    public MutableData Child(string path) => new(r, s.Concat(split(path)).ToArray());

    public object Value
    {
        get => val(get(r, s));
        set => set(r, s, tok(value));
    }
}

public class TransactionResult
{
    internal MutableData d;

    public static TransactionResult Success(MutableData data) => new() { d = data };
}
