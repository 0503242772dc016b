// Stand-in for the Unity engine (UnityEngine, UnityEngine.SceneManagement, UnityEngine.Networking, UnityEngine.Events):
// only the members the scripts call. The Engine class at the end holds the scene and runs its frames for the player.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>
        /// Unlike Unity, which copies the original's field values and child objects, this gives the
        /// clone fresh components. Their public object and component fields get new child objects,
        /// as AddComponent makes them.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            var source = original as GameObject ?? (original as Component).gameObject;
            var clone = new GameObject(source.name + "(Clone)");
            foreach (var component in source.Components)
            {
                clone.AddComponent(component.GetType());
            }
            return (T)(original is GameObject ? clone : (Object)clone.Get(original.GetType()));
        }
    }

    public class GameObject : Object
    {
        public string name;
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        internal readonly List<Component> Components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            UnityStandIn.Engine.Objects.Add(this);
        }

        internal bool ActiveInHierarchy => activeSelf && (transform.Parent == null || transform.Parent.gameObject.ActiveInHierarchy);

        public void SetActive(bool value) => activeSelf = value;

        /// <summary>
        /// Unity returns null when an object lacks the component. Here Get adds the component
        /// instead, so this never gives null.
        /// </summary>
        public T GetComponent<T>() where T : Component => (T)Get(typeof(T));

        // With no scene files, an object has the components the scripts ask of it.
        internal Component Get(Type type) => Components.Find(type.IsInstanceOfType) ?? AddComponent(type);

        // Each public GameObject or component field gets a child object named after it; prefabs stay out of the scene.
        internal Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            Components.Add(component);
            foreach (var field in type.GetFields().Where(f => f.FieldType == typeof(GameObject) || f.FieldType.IsSubclassOf(typeof(Component))))
            {
                var child = new GameObject(field.Name);
                child.transform.SetParent(transform);
                child.SetActive(!field.Name.EndsWith("Prefab"));
                field.SetValue(component, field.FieldType == typeof(GameObject) ? child : child.Get(field.FieldType));
            }
            return component;
        }
    }

    public class Transform
    {
        public GameObject gameObject { get; internal set; }
        public Vector3 localScale;
        internal Transform Parent;

        public void SetParent(Transform parent) => Parent = parent;
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string name => gameObject.name;

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component
    {
        internal bool Started;

        /// <summary>
        /// Unity stops a behaviour's coroutines when its object is deactivated or destroyed. Here
        /// they are not tied to the behaviour and run until they finish, throw, or a scene load
        /// clears them.
        /// </summary>
        public void StartCoroutine(IEnumerator routine) => UnityStandIn.Engine.StartCoroutine(routine);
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
    }

    public struct Color
    {
        public float r, g, b, a;
        public static Color white => new Color(1f, 1f, 1f);
        public static Color black => new Color(0f, 0f, 0f);
        public static Color green => new Color(0f, 1f, 0f);
        public static Color red => new Color(1f, 0f, 0f);

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        /// <summary>
        /// Unity clamps each channel to 0..1 before converting. Here there is no clamp, so a
        /// channel above 1 or below 0 wraps in the byte cast.
        /// </summary>
        public static implicit operator Color32(Color c) =>
            new Color32((byte)Mathf.RoundToInt(c.r * 255f), (byte)Mathf.RoundToInt(c.g * 255f), (byte)Mathf.RoundToInt(c.b * 255f), (byte)Mathf.RoundToInt(c.a * 255f));
    }

    public static class Mathf
    {
        public static int RoundToInt(float f) => (int)Math.Round(f);
    }

    public static class Random
    {
        static readonly System.Random Generator = new System.Random();

        public static int Range(int minInclusive, int maxExclusive) => Generator.Next(minInclusive, maxExclusive);
    }

    public static class Time
    {
        /// <summary>
        /// Unity gives real elapsed time, but this advances only when Engine.Frame runs, at 0.1 s a
        /// frame: 25 frames give 2.5 s.
        /// </summary>
        public static float time => UnityStandIn.Engine.Frames * UnityStandIn.Engine.FrameSeconds;
    }

    public enum KeyCode { None, Escape }

    public static class Input
    {
        public static bool GetKeyUp(KeyCode key) => UnityStandIn.Engine.KeyUp == key;

        /// <summary>
        /// The button number is ignored, unlike in Unity. Any button reads the one MouseDown flag.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => UnityStandIn.Engine.MouseDown;
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Unity keeps PlayerPrefs in platform storage. Here they are a JSON file in
        /// Engine.DataDir, read on each get and rewritten on each set.
        /// </summary>
        static string FilePath => Path.Combine(UnityStandIn.Engine.DataDir, "PlayerPrefs.json");

        static Dictionary<string, string> Read() => File.Exists(FilePath)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
            : new Dictionary<string, string>();

        public static string GetString(string key) => Read().GetValueOrDefault(key, "");

        public static void SetString(string key, string value)
        {
            var prefs = Read();
            prefs[key] = value;
            Directory.CreateDirectory(UnityStandIn.Engine.DataDir);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(prefs));
        }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier =>
            File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
    }

    public static class Debug
    {
        /// <summary>
        /// Unity writes the message to its log. Here only the message's text is kept in Engine.Log.
        /// </summary>
        public static void Log(object message) => UnityStandIn.Engine.Log.Add(message.ToString());
    }

    public static class Application
    {
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "Assets", "StreamingAssets");

        /// <summary>
        /// Unity ends the player, but here Engine.Quit is only set and the process goes on.
        /// </summary>
        public static void Quit() => UnityStandIn.Engine.Quit = true;
    }

    public class Sprite : Object
    {
        public string name;
    }

    public class TextAsset : Object
    {
        public string text;
    }

    public static class Resources
    {
        // Assets/Resources/<path>.<any extension> beside the program; null when missing.
        public static T Load<T>(string path) where T : Object
        {
            var file = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Assets", "Resources"), path + ".*").FirstOrDefault();
            if (file == null)
            {
                return null;
            }
            return (T)(typeof(T) == typeof(TextAsset) ? new TextAsset { text = File.ReadAllText(file) } : (Object)new Sprite { name = path });
        }
    }

    public class AudioClip : Object
    {
        internal float[] Data;
        internal int Channels, Frequency;

        public int samples => Data.Length / Channels;
        public float length => (float)samples / Frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { Data = new float[lengthSamples * channels], Channels = channels, Frequency = frequency };

        public bool GetData(float[] data, int offsetSamples)
        {
            Array.Copy(Data, offsetSamples * Channels, data, 0, Math.Min(data.Length, Data.Length - offsetSamples * Channels));
            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            Array.Copy(data, 0, Data, offsetSamples * Channels, Math.Min(data.Length, Data.Length - offsetSamples * Channels));
            return true;
        }
    }

    // Plays on the player's clock: time runs from Play until Pause, up to the clip's length.
    public class AudioSource : Component
    {
        public AudioClip clip;
        float _time, _playedAt = -1f;

        public float time
        {
            get => _playedAt < 0f ? _time : Math.Min(clip.length, _time + Time.time - _playedAt);
            set
            {
                _time = value;
                _playedAt = _playedAt < 0f ? _playedAt : Time.time;
            }
        }

        public void Play()
        {
            _time = time;
            _playedAt = Time.time;
        }

        public void Pause()
        {
            _time = time;
            _playedAt = -1f;
        }
    }

    // One microphone, recording silence as the player's clock runs, until the clip is full or End is called.
    public static class Microphone
    {
        static AudioClip _clip;
        static float _startedAt;

        public static string[] devices => UnityStandIn.Engine.MicrophoneConnected ? new[] { "Stand-in microphone" } : new string[0];

        public static void GetDeviceCaps(string deviceName, out int minFreq, out int maxFreq)
        {
            minFreq = 0;
            maxFreq = 0;
        }

        /// <summary>
        /// The device name and the loop flag are ignored. Unity with loop on wraps to the start,
        /// but here the position stops at the clip's end.
        /// </summary>
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            _startedAt = Time.time;
            return _clip = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
        }

        public static void End(string deviceName) => _clip = null;

        public static int GetPosition(string deviceName) =>
            _clip == null ? 0 : Math.Min(_clip.samples, (int)((Time.time - _startedAt) * _clip.Frequency));
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // Loaded at the end of the frame, as in Unity.
        public static void LoadScene(string sceneName) => UnityStandIn.Engine.PendingScene = sceneName;
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text = "";
    }

    // Real HTTP through the standard http_proxy setting; the coroutine that waits on it goes on at the next frame.
    public class UnityWebRequest
    {
        static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        string _url;

        public bool isNetworkError, isHttpError;
        public DownloadHandler downloadHandler = new DownloadHandler();

        public static UnityWebRequest Get(string uri) => new UnityWebRequest { _url = uri };

        /// <summary>
        /// Unity returns an async operation and sends in the background. This call blocks until the
        /// response comes or the 10 s timeout passes, then returns null.
        /// </summary>
        public object SendWebRequest()
        {
            try
            {
                var response = Client.GetAsync(_url).Result;
                isHttpError = !response.IsSuccessStatusCode;
                downloadHandler.text = response.Content.ReadAsStringAsync().Result;
            }
            catch (AggregateException)
            {
                isNetworkError = true;
            }
            return null;
        }
    }
}

namespace UnityStandIn
{
    using UnityEngine;

    // The running scene, its clock and its input, driven by the player.
    public static class Engine
    {
        public const float FrameSeconds = 0.1f;
        public static string DataDir = Environment.GetEnvironmentVariable("PLAYER_DATA")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "UnityPlayer");
        public static bool MicrophoneConnected = true;
        public static Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
        public static readonly List<string> Log = new List<string>();
        public static string SceneName;
        public static bool Quit;
        public static int Frames;
        public static KeyCode KeyUp;
        public static bool MouseDown;
        internal static string PendingScene;
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        static readonly List<IEnumerator> Coroutines = new List<IEnumerator>();

        public static bool Busy => Coroutines.Count > 0 || PendingScene != null;

        public static void LoadScene(string name)
        {
            if (!Scenes.TryGetValue(name, out var build))
            {
                Log.Add("Scene '" + name + "' is not in this build and can't be loaded.");
                return;
            }
            foreach (var behaviour in Behaviours(false))
            {
                Call(behaviour, "OnDestroy");
            }
            Objects.Clear();
            Coroutines.Clear();
            SceneName = name;
            build();
            foreach (var behaviour in Behaviours(true))
            {
                Call(behaviour, "Start");
            }
        }

        public static void Frame()
        {
            Frames++;
            foreach (var behaviour in Behaviours(true))
            {
                if (!behaviour.Started)
                {
                    Call(behaviour, "Start");
                }
                Call(behaviour, "Update");
            }
            foreach (var routine in Coroutines.ToList())
            {
                if (!Step(routine))
                {
                    Coroutines.Remove(routine);
                }
            }
            KeyUp = KeyCode.None;
            MouseDown = false;
            if (PendingScene != null)
            {
                var name = PendingScene;
                PendingScene = null;
                LoadScene(name);
            }
        }

        // Calls a script's method by name, as Unity does with Start, Update and UI handlers; an exception is logged.
        public static void Call(object target, string method, object value = null)
        {
            if (target is MonoBehaviour behaviour && method == "Start")
            {
                behaviour.Started = true;
            }
            var info = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                var parameters = info?.GetParameters();
                info?.Invoke(target, parameters.Length == 0 ? null : new[] { Convert.ChangeType(value, parameters[0].ParameterType) });
            }
            catch (TargetInvocationException e)
            {
                Log.Add("error: " + e.InnerException);
            }
        }

        internal static void StartCoroutine(IEnumerator routine)
        {
            if (Step(routine))
            {
                Coroutines.Add(routine);
            }
        }

        internal static void Destroy(GameObject gameObject) => Objects.RemoveAll(o =>
        {
            for (var t = o.transform; t != null; t = t.Parent)
            {
                if (t.gameObject == gameObject)
                {
                    return true;
                }
            }
            return false;
        });

        static bool Step(IEnumerator routine)
        {
            try
            {
                return routine.MoveNext();
            }
            catch (Exception e)
            {
                Log.Add("error: " + e);
                return false;
            }
        }

        static List<MonoBehaviour> Behaviours(bool activeOnly) => Objects.Where(o => !activeOnly || o.ActiveInHierarchy)
            .SelectMany(o => o.Components.OfType<MonoBehaviour>()).ToList();
    }
}
