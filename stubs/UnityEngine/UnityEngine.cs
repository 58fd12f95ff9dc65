// Stand-in for the Unity engine, not Unity: the members that the scripts and the example call, the
// frame loop that the host runs, and the console as the screen.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class UnityHost
    {
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<(MonoBehaviour owner, IEnumerator routine)> coroutines = new List<(MonoBehaviour, IEnumerator)>();
        internal static HashSet<KeyCode> held = new HashSet<KeyCode>(), previous = new HashSet<KeyCode>();
        public static bool quit;

        public static bool Busy => coroutines.Count > 0;

        public static void Restart()
        {
            behaviours.Clear();
            coroutines.Clear();
            held.Clear();
            PlayerPrefs.DeleteAll();
            Application.reachability = null;
            quit = false;
        }

        public static void Frame(params KeyCode[] keys)
        {
            if (quit)
                return;
            previous = held;
            held = new HashSet<KeyCode>(keys);
            var due = coroutines.ToList();
            foreach (var behaviour in Live().Where(b => !b.started))
            {
                behaviour.started = true;
                behaviour.Call("Start");
            }
            foreach (var behaviour in Live())
                behaviour.Call("Update");
            foreach (var coroutine in due)
            {
                // Coroutines stop only when their owner is destroyed; Unity also stops them when
                // the owner's GameObject is deactivated.
                if (!coroutine.owner)
                    coroutines.Remove(coroutine);
                else if (!(coroutine.routine.Current is CustomYieldInstruction wait && wait.keepWaiting))
                    Step(coroutine);
            }
            foreach (var behaviour in Live())
                behaviour.Call("LateUpdate");
        }

        static List<MonoBehaviour> Live() => behaviours.Where(b => b && b.gameObject.activeInHierarchy).ToList();

        internal static void Start(MonoBehaviour owner, IEnumerator routine)
        {
            coroutines.Add((owner, routine));
            Step((owner, routine));
        }

        static void Step((MonoBehaviour owner, IEnumerator routine) coroutine)
        {
            bool more;
            try
            {
                more = coroutine.routine.MoveNext();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                more = false;
            }
            if (!more)
                coroutines.Remove(coroutine);
        }
    }

    public class Object
    {
        internal bool destroyed;

        public static implicit operator bool(Object exists) => exists is not null && !exists.destroyed;

        /// <summary>
        /// Takes effect at once, unlike Unity, which destroys objects at the end of the current
        /// frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            obj.destroyed = true;
            if (obj is GameObject gameObject)
            {
                gameObject.components.ForEach(c => c.destroyed = true);
                gameObject.transform.children.ForEach(t => Destroy(t.gameObject));
                Console.WriteLine(gameObject.name + " destroyed");
            }
        }
    }

    public class GameObject : Object
    {
        public string name;
        public string tag = "Untagged";
        public readonly Transform transform;
        internal readonly List<Component> components = new List<Component>();
        bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public bool activeSelf => active;

        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Calls no OnEnable or OnDisable, unlike Unity.
        /// </summary>
        public void SetActive(bool value)
        {
            if (active == value)
                return;
            active = value;
            Console.WriteLine(name + (value ? " shown" : " hidden"));
        }

        public T AddComponent<T>() where T : Component
        {
            T component = Activator.CreateInstance<T>();
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                UnityHost.behaviours.Add(behaviour);
                // Awake runs even on an inactive GameObject, unlike Unity, which waits until the
                // object is first active.
                behaviour.Call("Awake");
            }
            return component;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>() where T : Component =>
            GetComponent<T>() ?? transform.children.Select(c => c.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        public void StartCoroutine(IEnumerator routine) => UnityHost.Start(this, routine);

        internal void Call(string message)
        {
            try
            {
                GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine(e.InnerException);
            }
        }
    }

    public class Camera : MonoBehaviour
    {
        public Color backgroundColor;

        public static Camera main => UnityHost.behaviours.OfType<Camera>().FirstOrDefault(c => c && c.gameObject.tag == "MainCamera" && c.gameObject.activeInHierarchy);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier => File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
    }

    /// <summary>
    /// Holds only three keys, numbered 0 to 2 rather than with Unity's values.
    /// </summary>
    public enum KeyCode
    {
        Tab,
        C,
        Delete
    }

    public static class Input
    {
        public static bool GetKey(KeyCode key) => UnityHost.held.Contains(key);

        public static bool GetKeyDown(KeyCode key) => GetKey(key) && !UnityHost.previous.Contains(key);
    }

    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> prefs = new Dictionary<string, object>();

        public static int GetInt(string key) => prefs.TryGetValue(key, out object value) && value is int number ? number : 0;

        public static string GetString(string key, string defaultValue = "") => prefs.TryGetValue(key, out object value) && value is string text ? text : defaultValue;

        public static void SetInt(string key, int value) => prefs[key] = value;

        public static void SetString(string key, string value) => prefs[key] = value;

        /// <summary>
        /// Writes nothing, so preferences last only as long as the process, unlike Unity, which
        /// stores them on disk.
        /// </summary>
        public static void Save()
        {
        }

        public static void DeleteAll() => prefs.Clear();
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaLocalAreaNetwork
    }

    public static class Application
    {
        internal static NetworkReachability? reachability;

        public static NetworkReachability internetReachability
        {
            get => reachability ?? (NetworkInterface.GetIsNetworkAvailable() ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable);
            // Settable here so tests can choose the result; in Unity the property is read-only.
            set => reachability = value;
        }

        public static void Quit()
        {
            UnityHost.quit = true;
            Console.WriteLine("Application quit");
        }

        public static void OpenURL(string url) => Console.WriteLine("Open URL: " + url);
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        /// <summary>
        /// System.Text.Json also reads and writes public properties, which Unity's JsonUtility
        /// ignores.
        /// </summary>
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);

        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);
    }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public sealed class WaitForSeconds : CustomYieldInstruction
    {
        readonly long until;

        public WaitForSeconds(float seconds)
        {
            // Counts wall-clock milliseconds, unlike Unity, which counts scaled game time.
            until = Environment.TickCount64 + (long)(seconds * 1000);
        }

        public override bool keepWaiting => Environment.TickCount64 < until;
    }

    public class WWW : CustomYieldInstruction
    {
        readonly Task<(byte[] data, string error)> request;

        public WWW(string url)
        {
            request = Task.Run(async () =>
            {
                try
                {
                    using var client = new HttpClient();
                    using var response = await client.GetAsync(url);
                    if (!response.IsSuccessStatusCode)
                        return (null, (int)response.StatusCode + " " + response.ReasonPhrase);
                    return (await response.Content.ReadAsByteArrayAsync(), (string)null);
                }
                catch (Exception e)
                {
                    return (null, e.Message);
                }
            });
        }

        public override bool keepWaiting => !request.IsCompleted;

        public byte[] bytes => request.Result.data;

        public string error => request.Result.error;

        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest
    {
        string url;
        WWW www;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest { url = uri };

        public UnityWebRequestAsyncOperation SendWebRequest() => new UnityWebRequestAsyncOperation(www = new WWW(url));

        public string error => www.error;

        public DownloadHandler downloadHandler => new DownloadHandler { data = www.bytes };
    }

    public class UnityWebRequestAsyncOperation : CustomYieldInstruction
    {
        readonly WWW www;

        internal UnityWebRequestAsyncOperation(WWW www)
        {
            this.www = www;
        }

        public override bool keepWaiting => www.keepWaiting;
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
    }
}

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static void CustomEvent(string customEventName, IDictionary<string, object> eventData) =>
            Console.WriteLine("Analytics event " + customEventName + ": " + string.Join(", ", eventData.Select(d => d.Key + "=" + d.Value)));
    }
}
