// Part of the stand-in for the Unity engine: Application, PlayerPrefs, Resources and scene loading.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        static string s_persistent;
        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');
        public static string streamingAssetsPath => dataPath + "/StreamingAssets";
        /// <summary>
        /// Unity's path is read-only and set per product. Here it defaults to a PersistentData
        /// folder beside the program, can be set, and setting it creates the folder.
        /// </summary>
        public static string persistentDataPath
        {
            get => s_persistent ??= Directory.CreateDirectory(Path.Combine(dataPath, "PersistentData")).FullName;
            set => s_persistent = Directory.CreateDirectory(value).FullName;
        }
        /// <summary>
        /// Always false here, even where Unity would report the editor.
        /// </summary>
        public static bool isEditor => false;
        /// <summary>
        /// Only prints the URL, where Unity would open it.
        /// </summary>
        public static void OpenURL(string url) => Console.Out.WriteLine("OpenURL: " + url);
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> s_values;
        static string s_loadedFrom;

        static Dictionary<string, string> Values
        {
            get
            {
                var file = FilePath;
                if (s_values != null && s_loadedFrom == file) return s_values;
                s_values = new Dictionary<string, string>();
                s_loadedFrom = file;
                if (File.Exists(file))
                    foreach (var line in File.ReadAllLines(file))
                    {
                        int t = line.IndexOf('\t');
                        if (t > 0) s_values[Unescape(line.Substring(0, t))] = Unescape(line.Substring(t + 1));
                    }
                return s_values;
            }
        }
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        static string Unescape(string s)
        {
            var b = new System.Text.StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 >= s.Length) { b.Append(s[i]); continue; }
                char c = s[++i];
                b.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return b.ToString();
        }

        /// <summary>
        /// Every Set rewrites the file here, whereas Unity writes on Save or on quit.
        /// </summary>
        static void Set(string key, string value) { Values[key] = value; Save(); }
        public static void SetInt(string key, int value) => Set(key, "i" + value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        public static void SetFloat(string key, float value) => Set(key, "f" + value.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
        public static void SetString(string key, string value) => Set(key, "s" + value);
        static string Get(string key, char kind) => Values.TryGetValue(key, out var v) && v.Length > 0 && v[0] == kind ? v.Substring(1) : null;
        public static int GetInt(string key, int defaultValue = 0) => int.TryParse(Get(key, 'i'), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var r) ? r : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => float.TryParse(Get(key, 'f'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var r) ? r : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Get(key, 's') ?? defaultValue;
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void Save()
        {
            var lines = new List<string>();
            foreach (var p in Values) lines.Add(Escape(p.Key) + "\t" + Escape(p.Value));
            File.WriteAllLines(FilePath, lines);
        }
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, Object> s_assets = new Dictionary<string, Object>();
        /// <summary>
        /// Register has no Unity counterpart, and Load finds only assets registered here, not
        /// Resources folders.
        /// </summary>
        public static void Register(string path, Object asset) => s_assets[path] = asset;
        public static Object Load(string path) => s_assets.TryGetValue(path, out var a) && a != null ? a : null;
        public static Object Load(string path, Type systemTypeInstance) { var a = Load(path); return systemTypeInstance.IsInstanceOfType(a) ? a : null; }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => Engine.LoadScene(sceneName);
        public static Scene GetActiveScene() => new Scene { name = Engine.s_activeScene };
    }
}
