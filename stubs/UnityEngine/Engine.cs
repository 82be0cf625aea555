// Stand-in for the Unity engine (the host, not rebuilt here): the members the game's scripts call,
// headless. The renderer stand-in draws nothing: a Text whose text changes, a GameObject shown or
// hidden, an animation or a sound played is one line on standard output; print and Debug (Unity's
// log) go to standard error.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class GameObject
    {
        public string name;
        public Transform transform;
        readonly List<Component> components = new List<Component>();
        bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public bool activeSelf => active;

        public void SetActive(bool value)
        {
            if (active == value)
            {
                return;
            }
            active = value;
            Screen.show(name + (value ? " shown" : " hidden"));
            // Activating calls OnEnable, but hiding calls no OnDisable here, unlike Unity.
            foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().Where(b => value))
            {
                b.invoke("OnEnable");
            }
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            c.gameObject = this;
            components.Add(c);
            (c as MonoBehaviour)?.added();
            return c;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }
    }

    public class Component
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Behaviour : Component
    {
    }

    public class Transform : Component
    {
        public Vector3 localScale = Vector3.one;
    }

    public class Coroutine
    {
        internal IEnumerator routine;
        internal bool done;
        Coroutine waiting;

        internal void step()
        {
            if (done || (waiting != null && !waiting.done))
            {
                return;
            }
            bool more = false;
            try
            {
                more = routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.Log(e);
            }
            if (!more || done)
            {
                done = true;
                Host.coroutines.Remove(this);
                return;
            }
            waiting = routine.Current as Coroutine;
        }
    }

    public class MonoBehaviour : Behaviour
    {
        bool started;

        internal void added()
        {
            Host.behaviours.Add(this);
            invoke("Awake");
            if (gameObject.activeSelf)
            {
                invoke("OnEnable");
            }
        }

        internal void frameUpdate()
        {
            if (!started)
            {
                started = true;
                invoke("Start");
            }
            invoke("Update");
        }

        internal void invoke(string method)
        {
            try
            {
                GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.Log(e.InnerException);
            }
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine c = new Coroutine { routine = routine };
            Host.coroutines.Add(c);
            c.step();
            return c;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in Host.coroutines.Where(c => c.routine == routine).ToList())
            {
                c.done = true;
                Host.coroutines.Remove(c);
            }
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }

    public class SpaceAttribute : Attribute
    {
    }

    public class TextAsset
    {
        public string text;
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : TextAsset, new()
        {
            // Only a .json file in a Resources folder beside the program is found; Unity also
            // loads other text extensions such as .txt.
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
            return File.Exists(file) ? new T { text = File.ReadAllText(file) } : null;
        }
    }

    public class Animator : Behaviour
    {
        public void Play(string state)
        {
            Screen.show(gameObject.name + " plays " + state);
        }

        public void StopPlayback()
        {
        }
    }

    public class AudioSource : Behaviour
    {
        public void Play()
        {
            Screen.show(gameObject.name + " plays");
        }

        public void Stop()
        {
            Screen.show(gameObject.name + " stops");
        }
    }

    // The renderer stand-in: what would be drawn is written as lines.
    public static class Screen
    {
        public static void show(string line)
        {
            if (!Host.loading)
            {
                Console.Out.WriteLine(line);
            }
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Error.WriteLine(message);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Log(string.Format(format, args));
        }
    }

    public static class Time
    {
        public static float timeScale = 1f;
        public static float unscaledDeltaTime;
        public static float unscaledTime;
        public static float realtimeSinceStartup => unscaledTime;

        internal static void advance(float dt)
        {
            unscaledDeltaTime = dt;
            unscaledTime += dt;
        }
    }

    public static class Random
    {
        static System.Random rng = new System.Random();

        /// <summary>
        /// Always below 1 here, since NextDouble excludes 1, whereas Unity's value can also be
        /// exactly 1.
        /// </summary>
        public static float value => (float)rng.NextDouble();

        public static void InitState(int seed)
        {
            // A seed gives System.Random's sequence rather than Unity's, so seeded results differ
            // from the engine's.
            rng = new System.Random(seed);
        }

        public static int Range(int min, int max)
        {
            return rng.Next(min, max);
        }
    }

    public static class Mathf
    {
        public const float Infinity = float.PositiveInfinity;

        // Math.Round rounds half to even, as Unity does.
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static float Clamp(float f, float min, float max) => Math.Clamp(f, min, max);
        public static float Clamp01(float t) => Clamp(t, 0f, 1f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static int Max(int a, int b) => Math.Max(a, b);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            return new Vector3(Mathf.Lerp(a.x, b.x, t), Mathf.Lerp(a.y, b.y, t), Mathf.Lerp(a.z, b.z, t));
        }

        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        /// <summary>
        /// Compares exactly here; Unity's == treats vectors within about 1e-5 of each other as
        /// equal.
        /// </summary>
        public static bool operator ==(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object o) => o is Vector3 v && v == this;
        public override int GetHashCode() => HashCode.Combine(x, y, z);
    }

    // Settings of the stand-in (environment variables): GAME_DEVICE names this device,
    // GAME_SAVE_DIR the folder of the local save.
    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier => Environment.GetEnvironmentVariable("GAME_DEVICE") ?? "device-1";
    }

    public static class Application
    {
        public static string persistentDataPath => Environment.GetEnvironmentVariable("GAME_SAVE_DIR") ?? "save";
    }

    // No network here: only a method nobody calls uses it.
    public class WWW
    {
        public string error = "no network";

        public WWW(string url)
        {
        }

        public bool MoveNext()
        {
            return false;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // The host builds its one scene anew.
        public static void LoadScene(int scene)
        {
            // The index is ignored and the rebuild happens at once, so code after the call runs on
            // the new scene; Unity finishes loading only in the next frame.
            Host.load();
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        string value = string.Empty;

        public string text
        {
            get => value;
            set
            {
                if (this.value != value)
                {
                    this.value = value;
                    Screen.show(gameObject.name + ": " + value);
                }
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData e);
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text;
    }

    // No network: a GET is answered at once by the Firebase stand-in's REST form of its database.
    public class UnityWebRequest
    {
        public int timeout;
        public bool isDone, isHttpError, isNetworkError;
        public string error;
        public DownloadHandler downloadHandler = new DownloadHandler();
        string url;

        public static UnityWebRequest Get(string url)
        {
            return new UnityWebRequest { url = url };
        }

        /// <summary>
        /// Finishes inside the call and returns nothing, whereas Unity's returns an operation to
        /// wait on. The timeout is ignored and the error flags stay false; the part of the address
        /// after the host is answered by the database's rest method.
        /// </summary>
        public void SendWebRequest()
        {
            downloadHandler.text = Firebase.Database.FirebaseDatabase.DefaultInstance.rest(url.Substring(url.IndexOf('/', url.IndexOf("//") + 2) + 1));
            isDone = true;
        }
    }
}
