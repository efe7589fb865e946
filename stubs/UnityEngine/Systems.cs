// Stand-in for the Unity engine: input, application, scenes, resources, 2D raycasts, player prefs,
// the WWW request and the immediate-mode GUI calls that the scripts make.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;

namespace UnityEngine
{
    public struct Touch
    {
        public TouchPhase phase;
        public Vector2 position;
    }

    public static class Input
    {
        static readonly List<Touch> touches = new List<Touch>();
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        static readonly HashSet<int> mouse = new HashSet<int>();

        public static int touchCount { get { return touches.Count; } }

        public static Touch GetTouch(int index)
        {
            return touches[index];
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return keys.Contains(key);
        }

        public static bool GetMouseButton(int button)
        {
            return mouse.Contains(button);
        }

        public static void Tap(Vector2 position)
        {
            touches.Add(new Touch { phase = TouchPhase.Began, position = position });
        }

        public static void PressKey(KeyCode key)
        {
            keys.Add(key);
        }

        internal static void EndFrame()
        {
            touches.Clear();
            keys.Clear();
            mouse.Clear();
        }
    }

    public static class Application
    {
        public static bool runInBackground;

        public static void Quit()
        {
            Engine.QuitRequested = true;
        }

        public static void OpenURL(string url)
        {
            // This only writes the URL to the output, unlike Unity, which opens it.
            Engine.Output("open url: " + url);
        }
    }

    public class Camera : Behaviour
    {
        public static Camera main { get; } = new Camera();

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            // This returns the point unchanged, unlike Unity, which maps it through the camera's
            // projection.
            return position;
        }
    }

    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 point, Camera camera)
        {
            Vector3 p = rect.position;
            // The camera, pivot and anchors are ignored, and the rect is taken as centred on its
            // position with sizeDelta as its full size, unlike Unity.
            return Math.Abs(point.x - p.x) <= rect.sizeDelta.x / 2 && Math.Abs(point.y - p.y) <= rect.sizeDelta.y / 2;
        }
    }

    public static class Resources
    {
        public static readonly Dictionary<string, Object> prefabs = new Dictionary<string, Object>();

        public static Object Load(string path)
        {
            return prefabs.TryGetValue(path, out Object o) ? o : null;
        }
    }

    public class Collider2D : Behaviour
    {
        public Vector2 size = new Vector2(1, 1);

        internal override void CopyFrom(Component source, Func<object, object> map)
        {
            size = ((Collider2D)source).size;
            isEnabled = ((Collider2D)source).isEnabled;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
    }

    public static class Physics2D
    {
        /// <summary>
        /// Direction and distance are ignored, unlike Unity, which casts along the ray. A collider
        /// is hit only when its box around the object's position holds the origin, and hits come in
        /// scene order, not by distance.
        /// </summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            var hits = new List<RaycastHit2D>();
            foreach (GameObject go in Engine.AllActive())
            {
                Collider2D col = go.GetComponent<Collider2D>();
                if (col == null || !col.enabled || !go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                Vector3 p = go.transform.position;
                if (Math.Abs(origin.x - p.x) <= col.size.x / 2 && Math.Abs(origin.y - p.y) <= col.size.y / 2)
                {
                    hits.Add(new RaycastHit2D { collider = col });
                }
            }
            return hits.ToArray();
        }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> values;
        static string path;

        internal static void Reload()
        {
            values = null;
        }

        static Dictionary<string, JsonElement> Values()
        {
            if (values == null)
            {
                path = Environment.GetEnvironmentVariable("GAME_PREFS") ?? "playerprefs.json";
                values = File.Exists(path)
                    ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path))
                    : new Dictionary<string, JsonElement>();
            }
            return values;
        }

        static void Save(string key, object value)
        {
            Values()[key] = JsonSerializer.SerializeToElement(value);
            File.WriteAllText(path, JsonSerializer.Serialize(values));
        }

        public static bool HasKey(string key)
        {
            return Values().ContainsKey(key);
        }

        public static int GetInt(string key)
        {
            return Values().TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number ? e.GetInt32() : 0;
        }

        public static string GetString(string key)
        {
            return Values().TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.String ? e.GetString() : "";
        }

        public static void SetInt(string key, int value)
        {
            Save(key, value);
        }

        public static void SetString(string key, string value)
        {
            Save(key, value);
        }
    }

    public sealed class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        }

        public void AddField(string fieldName, int value)
        {
            AddField(fieldName, value.ToString());
        }
    }

    // Posts the form at once to the GAME_SERVER address, keeping the path of the given URL.
    public sealed class WWW : YieldInstruction
    {
        static readonly HttpClient client = Loopback.Client();

        public string text = "";
        public string error;
        public bool isDone = true;

        public WWW(string url, WWWForm form)
        {
            string server = Environment.GetEnvironmentVariable("GAME_SERVER") ?? "http://127.0.0.1:7070/";
            string target = server.TrimEnd('/') + new Uri(url).PathAndQuery;
            try
            {
                using var request = new HttpRequestMessage(HttpMethod.Post, target) { Content = new FormUrlEncodedContent(form.fields) };
                using HttpResponseMessage response = client.Send(request);
                text = new StreamReader(response.Content.ReadAsStream()).ReadToEnd();
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        }
    }

    // An HTTP client that sends small requests at once (no Nagle delay) to the servers on loopback.
    public static class Loopback
    {
        public static HttpClient Client()
        {
            var handler = new SocketsHttpHandler
            {
                ConnectCallback = async (context, token) =>
                {
                    var socket = new System.Net.Sockets.Socket(System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp) { NoDelay = true };
                    await socket.ConnectAsync(context.DnsEndPoint, token);
                    return new System.Net.Sockets.NetworkStream(socket, true);
                }
            };
            return new HttpClient(handler);
        }
    }

    public static class GUILayout
    {
        static string lastLabel = "";

        public static void Space(float pixels) { }

        public static void Label(string text)
        {
            lastLabel = text;
            Engine.gui.Add(("label", text, null));
        }

        public static bool Button(string text)
        {
            Engine.gui.Add(("button", text, null));
            return Engine.guiClicks.Contains(text);
        }

        public static string TextField(string text)
        {
            if (Engine.guiTyped.TryGetValue(lastLabel, out string typed)) text = typed;
            Engine.gui.Add(("field", lastLabel, text));
            return text;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public class AsyncOperation : UnityEngine.YieldInstruction { }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName)
        {
            UnityEngine.Engine.pendingScene = sceneName;
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            LoadScene(sceneName);
            return new AsyncOperation();
        }

        public static Scene GetActiveScene()
        {
            return new Scene { name = UnityEngine.Engine.ActiveScene };
        }
    }
}

namespace UnityEngine.Networking
{
    // The scripts name this namespace; the WWW class they use lives in UnityEngine.
    public static class NetworkingNamespace { }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToList()) call();
        }
    }
}
