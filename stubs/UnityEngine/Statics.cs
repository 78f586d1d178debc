// Part of the Unity engine stand-in: Time, Debug, Input, Screen, GUI, Application, PlayerPrefs, SystemInfo, Resources, WWW.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time => (float)Engine.time;
        public static int frameCount => Engine.frame;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
    }

    public static class Input
    {
        public static Vector3 mousePosition => Engine.mouse;
        /// <summary>
        /// Every axis but Mouse ScrollWheel reads 0 here, whereas Unity reads the configured axis
        /// and throws for a name that is not set up.
        /// </summary>
        public static float GetAxis(string axisName) => axisName == "Mouse ScrollWheel" ? Engine.scroll : 0;
        public static bool GetMouseButtonDown(int button) => Engine.down[button];
        public static bool GetMouseButton(int button) => Engine.held[button];
        public static bool GetMouseButtonUp(int button) => Engine.up[button];
        public static bool GetKeyDown(KeyCode key) => Engine.keys.Contains(key);
        /// <summary>
        /// This reads the same pressed-key list as GetKeyDown, so it holds no longer than that
        /// does, whereas Unity's GetKey stays true for as long as the key is held.
        /// </summary>
        public static bool GetKey(KeyCode key) => Engine.keys.Contains(key);
    }

    public static class Screen
    {
        public static int width { get; set; } = 720;
        public static int height { get; set; } = 1280;
    }

    public static class GUI
    {
        public static void Box(Rect position, string text) => Engine.gui.Add(text);
    }

    public static class Application
    {
        public static bool isEditor => false;
        public static string version => "1.0";
        public static string loadedLevelName => Engine.loadedLevelName;
        public static int loadedLevel => Engine.loadedLevel;
        public static void LoadLevel(string name) => Engine.pendingLoad = name;
        public static void LoadLevel(int index) => Engine.pendingLoad = Engine.scenes[index].name;
        public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);
        public static void Quit() => Engine.quit = true;

        public static string persistentDataPath
        {
            get
            {
                string p = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(p)) p = Path.Combine(Directory.GetCurrentDirectory(), "PersistentData");
                Directory.CreateDirectory(p);
                return p;
            }
        }
    }

    public static class PlayerPrefs
    {
        class Store
        {
            public Dictionary<string, string> s = new Dictionary<string, string>();
            public Dictionary<string, int> i = new Dictionary<string, int>();
            public Dictionary<string, float> f = new Dictionary<string, float>();
        }

        static readonly JsonSerializerOptions s_json = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };
        static Store s_store;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
        static Store D => s_store ??= File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath), s_json) : new Store();

        internal static void Reload() => s_store = null;
        public static void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(D, s_json));
        public static bool HasKey(string key) => D.s.ContainsKey(key) || D.i.ContainsKey(key) || D.f.ContainsKey(key);
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => D.s.TryGetValue(key, out var v) ? v : defaultValue;
        public static int GetInt(string key, int defaultValue = 0) => D.i.TryGetValue(key, out var v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => D.f.TryGetValue(key, out var v) ? v : defaultValue;
        /// <summary>
        /// Each setter here writes the whole store to the file at once, whereas Unity writes
        /// PlayerPrefs on Save or on quitting.
        /// </summary>
        public static void SetString(string key, string value) { Remove(key); D.s[key] = value; Save(); }
        public static void SetInt(string key, int value) { Remove(key); D.i[key] = value; Save(); }
        public static void SetFloat(string key, float value) { Remove(key); D.f[key] = value; Save(); }
        public static void DeleteKey(string key) { Remove(key); Save(); }
        public static void DeleteAll() { s_store = new Store(); Save(); }
        static void Remove(string key) { D.s.Remove(key); D.i.Remove(key); D.f.Remove(key); }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get
            {
                string id = Environment.GetEnvironmentVariable("UNITY_DEVICE_ID");
                if (!string.IsNullOrEmpty(id)) return id;
                string file = Path.Combine(Application.persistentDataPath, "DeviceId.txt");
                if (!File.Exists(file)) File.WriteAllText(file, Guid.NewGuid().ToString("N"));
                return File.ReadAllText(file).Trim();
            }
        }
    }

    // Text assets are read from the folder Resources beside the program; other assets are blank placeholders.
    public static class Resources
    {
        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        static TextAsset Read(string file) => new TextAsset(File.ReadAllText(file)) { name = Path.GetFileNameWithoutExtension(file) };

        public static T Load<T>(string path) where T : Object
        {
            // Any type that is not TextAsset gives a blank placeholder for any path here, whereas
            // Unity gives the asset at that path or null.
            if (!typeof(T).IsAssignableFrom(typeof(TextAsset))) return (T)Object.Blank(typeof(T), path);
            string dir = Path.Combine(Root, Path.GetDirectoryName(path) ?? ""), file = Path.GetFileName(path);
            if (!Directory.Exists(dir)) return null;
            foreach (var f in Directory.GetFiles(dir))
                if (Path.GetFileNameWithoutExtension(f) == file && !f.EndsWith(".meta")) return Read(f) as T;
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var list = new List<T>();
            string dir = Path.Combine(Root, path);
            if (typeof(T).IsAssignableFrom(typeof(TextAsset)) && Directory.Exists(dir))
            {
                var files = Directory.GetFiles(dir, "*", SearchOption.AllDirectories);
                Array.Sort(files, StringComparer.Ordinal);
                foreach (var f in files) if (!f.EndsWith(".meta")) list.Add(Read(f) as T);
            }
            return list.ToArray();
        }
    }

    public static class Caching
    {
        public static bool ready => true;
    }

    // A real HTTP GET on a background task; a coroutine that yields it waits until it is done.
    public class WWW : IDisposable
    {
        static readonly HttpClient s_http = new HttpClient();
        volatile bool m_done;
        string m_error;
        byte[] m_bytes;
        AssetBundle m_bundle;

        public string url { get; }

        public WWW(string url)
        {
            this.url = url;
            Task.Run(async () =>
            {
                try
                {
                    using var r = await s_http.GetAsync(url);
                    m_bytes = await r.Content.ReadAsByteArrayAsync();
                    if (!r.IsSuccessStatusCode) m_error = (int)r.StatusCode + " " + r.ReasonPhrase;
                }
                catch (Exception e) { m_error = e.Message; }
                m_done = true;
            });
        }

        /// <summary>
        /// Nothing is cached in this stub, and the bundle is an empty placeholder whose LoadAsset
        /// makes blank assets, whereas Unity builds the bundle from the downloaded data.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version) => new WWW(url) { m_bundle = new AssetBundle { name = url } };

        public bool isDone => m_done;
        public float progress => m_done ? 1 : 0;
        public float uploadProgress => m_done ? 1 : 0;
        public string error => m_done ? m_error : null;
        public byte[] bytes => m_done ? m_bytes ?? new byte[0] : new byte[0];
        public string text => Encoding.UTF8.GetString(bytes);
        public AssetBundle assetBundle => m_done && m_error == null ? m_bundle : null;
        public void Dispose() { }
    }
}
