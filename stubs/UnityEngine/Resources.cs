// Stand-in for Unity's Resources, TextAsset, AudioClip, PlayerPrefs, Application and Debug: assets are
// read from the Resources folder beside the program, PlayerPrefs live in a plain file under
// persistentDataPath, and the log goes to the console.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset(string text) { data = System.Text.Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] bytes) { data = bytes; }
        public string text => System.Text.Encoding.UTF8.GetString(data).TrimStart('\uFEFF');
        public byte[] bytes => data;
        public override string ToString() { return text; }
    }

    public class AudioClip : Object
    {
        public float length { get; internal set; }

        /// <summary>
        /// Only length is filled in, from the byte rate in the header and the size of the data
        /// chunk; no samples, channels or frequency are read, unlike a Unity AudioClip.
        /// </summary>
        internal static AudioClip FromWav(string path)
        {
            byte[] b = File.ReadAllBytes(path);
            int byteRate = BitConverter.ToInt32(b, 28), dataSize = 0;
            for (int i = 12; i + 8 <= b.Length; i += 8 + BitConverter.ToInt32(b, i + 4))
                if (b[i] == 'd' && b[i + 1] == 'a' && b[i + 2] == 't' && b[i + 3] == 'a') { dataSize = BitConverter.ToInt32(b, i + 4); break; }
            return new AudioClip { length = byteRate > 0 ? (float)dataSize / byteRate : 0f };
        }
    }

    public static class Resources
    {
        public static string root = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path, Type type)
        {
            string dir = Path.GetDirectoryName(Path.Combine(root, path));
            if (!Directory.Exists(dir)) return null;
            foreach (string file in Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal))
            {
                if (Path.GetFileNameWithoutExtension(file) != Path.GetFileName(path)) continue;
                string ext = Path.GetExtension(file).ToLowerInvariant();
                Object asset = null;
                // Only these text extensions give a TextAsset and .wav gives an AudioClip; any
                // other file yields null, whereas Unity loads many more asset types.
                if (new[] { ".txt", ".json", ".csv", ".bytes" }.Contains(ext)) asset = new TextAsset(File.ReadAllBytes(file));
                else if (ext == ".wav") asset = AudioClip.FromWav(file);
                if (asset != null && type.IsInstanceOfType(asset)) { asset.name = Path.GetFileName(path); return asset; }
            }
            return null;
        }

        /// <summary>Every asset of that type under the folder (MoonSharp looks its scripts up this way).</summary>
        public static Object[] LoadAll(string path, Type type)
        {
            string dir = Path.Combine(root, path);
            if (!Directory.Exists(dir)) return new Object[0];
            return Directory.GetFiles(dir).Select(f => Load(Path.Combine(path, Path.GetFileNameWithoutExtension(f)), type)).Where(a => a != null).ToArray();
        }

        /// <summary>
        /// Unloads nothing and returns an operation that is already done.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }
    }

    public static class PlayerPrefs
    {
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        static Dictionary<string, string> Read()
        {
            var prefs = new Dictionary<string, string>();
            if (File.Exists(FilePath))
                foreach (string line in File.ReadAllLines(FilePath))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0) prefs[line.Substring(0, eq)] = line.Substring(eq + 1);
                }
            return prefs;
        }

        public static string GetString(string key) { return GetString(key, string.Empty); }
        public static string GetString(string key, string defaultValue) { return Read().TryGetValue(key, out string v) ? v : defaultValue; }
        public static void SetString(string key, string value)
        {
            var prefs = Read();
            prefs[key] = value;
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(FilePath, prefs.Select(p => p.Key + "=" + p.Value));
        }
    }

    public static class Application
    {
        /// <summary>
        /// A fixed folder under the system temp directory, unlike Unity, which builds this path
        /// from the company and product name.
        /// </summary>
        public static string persistentDataPath = Path.Combine(Path.GetTempPath(), "gapdata");
        public static bool isPlaying = true;
        /// <summary>
        /// Only logs the URL; nothing is opened, unlike Unity.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("[OpenURL] " + url); }
        /// <summary>
        /// Does not end the process: it sets the quit flag and broadcasts OnApplicationQuit once,
        /// and later calls do nothing.
        /// </summary>
        public static void Quit()
        {
            if (EngineLoop.quitRequested) return;
            EngineLoop.quitRequested = true;
            EngineLoop.Broadcast("OnApplicationQuit");
            Debug.Log("[Application] quit");
        }
    }

    public static class Debug
    {
        public static event Action<string, string> Logged;
        static void Write(string level, object message)
        {
            string text = message?.ToString() ?? "Null";
            Console.WriteLine(level == "Log" ? text : level + ": " + text);
            Logged?.Invoke(level, text);
        }
        public static void Log(object message) { Write("Log", message); }
        public static void LogWarning(object message) { Write("Warning", message); }
        public static void LogError(object message) { Write("Error", message); }
        public static void LogException(Exception e) { Write("Error", e); }
    }
}
