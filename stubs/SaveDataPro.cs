// Stand-in for the SaveDataPro asset, not its code: DataManager keeps each key as a JSON file
// (JsonUtility) under Application.persistentDataPath/SaveData; SaveDataProConfig holds the auto-save
// settings; AutoSaveManager saves what is registered every autoSaveInterval seconds of game time.
// Written from what Core.Data.SaveManager calls.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace SaveDataPro.DataManager
{
    public static class DataManager
    {
        private const string Folder = "SaveData";
        private const string Extension = ".json";

        private static string FolderPath => Path.Combine(Application.persistentDataPath, Folder);

        private static string FilePath(string key) => Path.Combine(FolderPath, key + Extension);

        public static void Save<T>(string key, T data)
        {
            Directory.CreateDirectory(FolderPath);
            File.WriteAllText(FilePath(key), JsonUtility.ToJson(data, true));
            Debug.Log($"[DataManager] Saved '{key}'.");
        }

        /// <summary>Returns defaultValue when the key was never saved.</summary>
        public static T Load<T>(string key, T defaultValue)
        {
            string path = FilePath(key);
            if (!File.Exists(path))
            {
                Debug.Log($"[DataManager] No save for '{key}', using the default.");
                return defaultValue;
            }

            T data = JsonUtility.FromJson<T>(File.ReadAllText(path));
            Debug.Log($"[DataManager] Loaded '{key}'.");
            return data;
        }

        public static void Delete(string key)
        {
            string path = FilePath(key);
            if (!File.Exists(path)) return;
            File.Delete(path);
            Debug.Log($"[DataManager] Deleted '{key}'.");
        }

        public static bool Exists(string key) => File.Exists(FilePath(key));

        public static string[] GetAllKeys()
        {
            if (!Directory.Exists(FolderPath)) return new string[0];

            var keys = new List<string>();
            foreach (string path in Directory.GetFiles(FolderPath, "*" + Extension))
                keys.Add(Path.GetFileNameWithoutExtension(path));
            keys.Sort(System.StringComparer.Ordinal);
            return keys.ToArray();
        }
    }

    /// <summary>Shared settings; auto-save is off until someone turns it on.</summary>
    public class SaveDataProConfig
    {
        private static SaveDataProConfig _instance;

        public static SaveDataProConfig Instance => _instance ??= new SaveDataProConfig();

        public bool enableAutoSave;
        public float autoSaveInterval = 300f;
    }

    /// <summary>
    /// Made on demand on its own kept GameObject; counts game time while auto-save is on and saves
    /// every registered object under its key each interval.
    /// </summary>
    public class AutoSaveManager : MonoBehaviour
    {
        private static AutoSaveManager _instance;

        public static AutoSaveManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("AutoSaveManager");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<AutoSaveManager>();
                }
                return _instance;
            }
        }

        private readonly Dictionary<string, object> _registered = new Dictionary<string, object>();
        private float _elapsed;

        /// <summary>A key registered again now saves the new object.</summary>
        public void Register(object data, string key)
        {
            _registered[key] = data;
            Debug.Log($"[AutoSaveManager] Registered '{key}'.");
        }

        private void Update()
        {
            SaveDataProConfig config = SaveDataProConfig.Instance;
            if (!config.enableAutoSave) return;

            _elapsed += Time.deltaTime;
            if (_elapsed < config.autoSaveInterval) return;

            _elapsed = 0f;
            foreach (KeyValuePair<string, object> entry in _registered)
                DataManager.Save(entry.Key, entry.Value);
            Debug.Log($"[AutoSaveManager] Auto-saved {_registered.Count} object(s).");
        }
    }
}
