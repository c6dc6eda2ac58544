// Stand-in for the Unity engine's Application, Time, Input, Screen, PlayerPrefs, Resources and JsonUtility.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13
    }

    public enum SystemLanguage
    {
        English = 10,
        Russian = 30
    }

    public enum NetworkReachability
    {
        NotReachable
    }

    public static class Application
    {
        static string m_DataPath;

        /// <summary>
        /// The game's data folder: Data under the working directory unless set. The save, the prefs and
        /// the avatars live here.
        /// </summary>
        public static string dataPath
        {
            get
            {
                // Unity's dataPath is read-only and names the player's own data folder. Here it
                // can be set, it defaults to Data under the working directory, and that folder is
                // created on every read.
                if (m_DataPath == null) m_DataPath = Path.Combine(Directory.GetCurrentDirectory(), "Data");
                Directory.CreateDirectory(m_DataPath);
                return m_DataPath;
            }
            set { m_DataPath = value; }
        }

        /// <summary>
        /// In Unity the persistent data folder is separate from dataPath. In this stub both give
        /// the same folder.
        /// </summary>
        public static string persistentDataPath { get { return dataPath; } }

        /// <summary>
        /// Always LinuxPlayer here, whatever machine runs the program.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }

        /// <summary>
        /// Always NotReachable here; Unity reports the device's actual connection.
        /// </summary>
        public static NetworkReachability internetReachability { get { return NetworkReachability.NotReachable; } }

        public static SystemLanguage systemLanguage
        {
            // Only Russian or English comes out here: any UI culture other than "ru" gives
            // English, where Unity names many more languages.
            get { return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ru" ? SystemLanguage.Russian : SystemLanguage.English; }
        }

        public static int targetFrameRate { get; set; }

        /// <summary>Set once the game asks to quit; the host program ends then.</summary>
        public static bool isQuitting { get; internal set; }

        public static void Quit() { isQuitting = true; }

        /// <summary>There is no browser: the address is printed.</summary>
        public static void OpenURL(string url) { Console.WriteLine("open: " + url); }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; } = Engine.FrameTime;
        public static float timeScale { get; set; } = 1f;
    }

    public static class Input
    {
        /// <summary>True in the frame after the host program pressed the mouse (Press).</summary>
        public static bool GetMouseButtonDown(int button) { return button == 0 && Engine.mouseDown; }

        /// <summary>Presses the mouse in the next frame.</summary>
        public static void Press() { Engine.mouseNext = true; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class Screen
    {
        public static int sleepTimeout { get; set; }
    }

    /// <summary>Preferences kept in a file in Application.persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string loadedFrom;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "prefs.json"); } }

        static Dictionary<string, string> Values
        {
            get
            {
                string path = FilePath;
                if (values == null || loadedFrom != path)
                {
                    loadedFrom = path;
                    values = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
                }
                return values;
            }
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void SetInt(string key, int value) { Values[key] = "i" + value.ToString(CultureInfo.InvariantCulture); }
        public static void SetFloat(string key, float value) { Values[key] = "f" + value.ToString("R", CultureInfo.InvariantCulture); }
        public static void SetString(string key, string value) { Values[key] = "s" + value; }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Values.TryGetValue(key, out string v) && v[0] == 'i' ? int.Parse(v.Substring(1), CultureInfo.InvariantCulture) : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return Values.TryGetValue(key, out string v) && v[0] == 'f' ? float.Parse(v.Substring(1), CultureInfo.InvariantCulture) : defaultValue;
        }

        /// <summary>A missing key gives the default, and "" when the default is null.</summary>
        public static string GetString(string key, string defaultValue = "")
        {
            return Values.TryGetValue(key, out string v) && v[0] == 's' ? v.Substring(1) : defaultValue ?? "";
        }

        public static void DeleteAll() { Values.Clear(); }

        public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(Values)); }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; private set; }
    }

    public static class Resources
    {
        /// <summary>
        /// Reads Resources/NAME.* beside the program: text files as TextAsset, PNG files as Texture2D.
        /// Art without a file is a blank placeholder.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            string dir = Path.Combine(AppContext.BaseDirectory, "Resources");
            string file = null;
            string folder = Path.GetDirectoryName(Path.Combine(dir, path));
            if (Directory.Exists(folder))
            {
                foreach (string f in Directory.GetFiles(folder, Path.GetFileName(path) + ".*")) file = f;
            }
            if (typeof(T) == typeof(TextAsset)) return file == null ? null : (T)(Object)new TextAsset(File.ReadAllText(file));
            if (typeof(T) == typeof(Texture2D) || typeof(T) == typeof(Texture))
            {
                Texture2D tex = new Texture2D(256, 256);
                if (file != null) tex.LoadImage(File.ReadAllBytes(file));
                tex.name = path;
                return (T)(Object)tex;
            }
            if (typeof(T) == typeof(Sprite)) return (T)(Object)Sprite.Create(Load<Texture2D>(path), new Rect(0, 0, 256, 256), new Vector2(0.5f, 0.5f), 100);
            // For a path with no asset, Unity gives null. This stub instead builds a blank object
            // of the requested type, named after the path.
            T blank = (T)Activator.CreateInstance(typeof(T), true);
            blank.name = path;
            return blank;
        }

        /// <summary>Every object of the type, inactive ones and prefabs included.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (GameObject go in Engine.All())
            {
                // Only components match here, so asking for GameObject or for an asset type gives
                // an empty array; Unity returns those objects as well.
                foreach (Component c in go.components) if (c is T t && !c.destroyed) found.Add(t);
            }
            return found.ToArray();
        }
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        public static T FromJson<T>(string json) { return JsonSerializer.Deserialize<T>(json, options); }
    }
}
