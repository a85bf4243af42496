// Stand-in for Unity's runtime services (Time, Debug, Application, PlayerPrefs, JsonUtility, Resources, Screen,
// UnityEngine.SceneManagement), not Unity's code: plain implementations over the host loop in Host.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class Time
    {
        internal static float Step = 1f / 60f;
        public static float timeScale { get; set; } = 1f;
        /// <summary>
        /// Each frame lasts a fixed Step here (one sixtieth of a second by default) times
        /// timeScale, unlike Unity, which measures the real time between frames.
        /// </summary>
        public static float deltaTime => Step * timeScale;
        public static float unscaledDeltaTime => Step;
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Host.Print(message?.ToString() ?? "Null");
        public static void LogWarning(object message) => Host.Print("Warning: " + message);
        public static void LogError(object message) => Host.Print("Error: " + message);
        public static void LogException(Exception exception) =>
            Host.Print("Exception: " + exception.GetType().Name + ": " + exception.Message + Environment.NewLine + exception.StackTrace);
    }

    public static class Application
    {
        private static string _persistentDataPath;
        public static string persistentDataPath
        {
            // Defaults to a folder under the system temp path in this stub, unlike Unity's
            // per-company and per-product location; setting it, which only the host can do, drops
            // the cached PlayerPrefs so they are read again from the new folder.
            get => _persistentDataPath ??= Path.Combine(Path.GetTempPath(), "GamePersistentData");
            internal set { _persistentDataPath = value; PlayerPrefs.Reload(); }
        }
        public static void Quit() => Host.RequestQuit();
    }

    /// <summary>Kept as JSON in PlayerPrefs.json under persistentDataPath, written at every change.</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, JsonNode> _values;
        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        internal static void Reload() => _values = null;
        private static Dictionary<string, JsonNode> Values
        {
            get
            {
                if (_values != null) return _values;
                _values = new Dictionary<string, JsonNode>();
                if (File.Exists(FilePath) && JsonNode.Parse(File.ReadAllText(FilePath)) is JsonObject obj)
                    foreach (var kv in obj) _values[kv.Key] = kv.Value?.DeepClone();
                return _values;
            }
        }
        private static void Set(string key, JsonNode value) { Values[key] = JsonNode.Parse(value.ToJsonString()); Save(); }

        public static void SetFloat(string key, float value) => Set(key, JsonValue.Create(value));
        public static void SetInt(string key, int value) => Set(key, JsonValue.Create(value));
        /// <summary>
        /// Both getters read any stored number through double, so a key set by SetInt reads as a
        /// float and one set by SetFloat reads as a truncated int (2.7 gives 2), unlike Unity,
        /// which returns defaultValue when the stored type does not match.
        /// </summary>
        public static float GetFloat(string key, float defaultValue = 0f) =>
            Values.TryGetValue(key, out var v) && v is JsonValue j && j.TryGetValue(out double d) ? (float)d : defaultValue;
        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out var v) && v is JsonValue j && j.TryGetValue(out double d) ? (int)d : defaultValue;
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            var obj = new JsonObject();
            foreach (var kv in Values) obj[kv.Key] = kv.Value?.DeepClone();
            File.WriteAllText(FilePath, obj.ToJsonString());
        }
    }

    /// <summary>Over the fields Unity serializes: public or [SerializeField], not static, readonly or [NonSerialized].</summary>
    public static class JsonUtility
    {
        public static string ToJson(object obj, bool prettyPrint) =>
            obj == null ? "" : Write(obj).ToJsonString(new JsonSerializerOptions { WriteIndented = prettyPrint });
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            var obj = Activator.CreateInstance(type, true);
            FromJsonOverwrite(json, obj);
            return obj;
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            if (JsonNode.Parse(json) is JsonObject node) Read(node, objectToOverwrite);
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                 && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                chain.Insert(0, t);
            foreach (var t in chain)
                foreach (var f in t.GetFields(flags))
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && !typeof(Delegate).IsAssignableFrom(f.FieldType)
                        && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializable(f.FieldType))
                        yield return f;
            if (type.IsSubclassOf(typeof(Behaviour)))
                yield return typeof(Behaviour).GetField("m_Enabled", BindingFlags.Instance | BindingFlags.NonPublic);
        }

        internal static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>)) return false;
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !typeof(IDictionary).IsAssignableFrom(t);
        }

        private static JsonNode Write(object value)
        {
            switch (value)
            {
                case null: return null;
                case string s: return JsonValue.Create(s);
                case bool b: return JsonValue.Create(b);
                case Enum e: return JsonValue.Create(System.Convert.ToInt64(e));
                case float f: return JsonValue.Create(f);
                case double d: return JsonValue.Create(d);
                case Object o: return new JsonObject { ["instanceID"] = o ? o.GetInstanceID() : 0 };
                case IList list:
                    var arr = new JsonArray();
                    foreach (var item in list) arr.Add(Write(item));
                    return arr;
            }
            if (value.GetType().IsPrimitive) return JsonValue.Create(System.Convert.ToInt64(value));
            var obj = new JsonObject();
            foreach (var f in SerializedFields(value.GetType())) obj[f.Name] = Write(f.GetValue(value));
            return obj;
        }

        private static void Read(JsonObject node, object target)
        {
            foreach (var f in SerializedFields(target.GetType()))
                if (node.TryGetPropertyValue(f.Name, out var child) && !typeof(Object).IsAssignableFrom(f.FieldType))
                    f.SetValue(target, Convert(child, f.FieldType, f.GetValue(target)));
        }

        private static object Convert(JsonNode node, Type type, object existing)
        {
            if (node == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type == typeof(string)) return node.GetValue<string>();
            if (type.IsEnum)
            {
                var v = node.AsValue();
                return v.TryGetValue(out string name) ? Enum.Parse(type, name) : Enum.ToObject(type, v.GetValue<long>());
            }
            if (type == typeof(bool)) return node.GetValue<bool>();
            if (type.IsPrimitive) return System.Convert.ChangeType(node.GetValue<double>(), type);
            if (typeof(Object).IsAssignableFrom(type)) return existing;
            if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                var elementType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var items = node.AsArray().Select(n => Convert(n, elementType, null)).ToList();
                if (type.IsArray)
                {
                    var array = Array.CreateInstance(elementType, items.Count);
                    for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
                    return array;
                }
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in items) list.Add(item);
                return list;
            }
            var obj = existing ?? Activator.CreateInstance(type, true);
            Read(node.AsObject(), obj);
            return obj;
        }
    }

    public static class Resources
    {
        /// <summary>Every live object of the type: scene objects (active or not), kept objects and assets.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Host.FindObjects<T>(true, true).ToArray();
        public static T GetBuiltinResource<T>(string path) where T : Object => Host.BuiltinResource<T>(path);
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; } = true;
        /// <summary>
        /// Applies width, height and fullScreen at once, unlike Unity, which switches resolution
        /// only when the current frame ends; the starting 1920 by 1080 is fixed, not read from a
        /// display.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public static class QualitySettings
    {
        /// <summary>
        /// Three fixed level names stand in for the list Unity reads from the project's quality
        /// settings.
        /// </summary>
        public static string[] names { get; } = { "Low", "Medium", "High" };
        private static int _level = 2;
        public static int vSyncCount { get; set; } = 1;
        public static int GetQualityLevel() => _level;
        public static void SetQualityLevel(int index) => _level = Mathf.Clamp(index, 0, names.Length - 1);
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        internal int Handle;
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>Takes effect at the end of the frame, as in Unity.</summary>
        public static void LoadScene(string sceneName) => Host.RequestLoad(sceneName, -1);
        public static void LoadScene(int sceneBuildIndex) => Host.RequestLoad(null, sceneBuildIndex);
        public static Scene GetActiveScene() => Host.ActiveScene;

        /// <summary>
        /// Every load is reported as Single, the only mode this stub has, unlike Unity, which also
        /// has Additive.
        /// </summary>
        internal static void RaiseLoaded(Scene scene) => sceneLoaded?.Invoke(scene, LoadSceneMode.Single);
    }
}
