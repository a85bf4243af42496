using System;
using UnityEngine;
using SaveDataPro.DataManager;

namespace Core.Data
{
    /// <summary>
    /// Singleton that orchestrates save/load operations using SaveDataPro.
    /// Persists across scene loads and supports auto-save.
    /// </summary>
    [DefaultExecutionOrder(-85)]
    public class SaveManager : MonoBehaviour
    {
        /// <summary>
        /// Save writes both keys, SaveGameplay writes only the gameplay key, and Load reads both,
        /// the quick-saved gameplay key over the game data's copy.
        /// </summary>
        private const string GAME_DATA_KEY = "game_data";
        private const string GAMEPLAY_KEY = "gameplay_progress";

        /// <summary>
        /// Execution order -85 runs this Awake before scripts with default order, so Instance and
        /// Data are already set when their Awake runs.
        /// </summary>
        public static SaveManager Instance { get; private set; }

        /// <summary>
        /// The currently loaded game data.
        /// </summary>
        public GameData Data { get; private set; }

        [Header("Auto Save")]
        [SerializeField] private bool _enableAutoSave = true;
        [SerializeField] private float _autoSaveInterval = 300f;

        private void Awake()
        {
            // A duplicate destroys its own GameObject, so only the first instance survives scene
            // loads.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            DontDestroyOnLoad(gameObject);

            // Load hands the auto-saver the loaded object rather than a null Data.
            Load();
        }

        private void OnApplicationQuit()
        {
            Save();
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            // A true pause status means the app is going to the background, where it may be closed
            // without a quit callback.
            if (pauseStatus)
            {
                Save();
            }
        }

        /// <summary>
        /// Saves all game data to disk.
        /// </summary>
        public void Save()
        {
            // Save always writes an object, creating defaults when nothing was loaded.
            if (Data == null)
            {
                Data = new GameData();
            }

            try
            {
                DataManager.Save(GAME_DATA_KEY, Data);
                DataManager.Save(GAMEPLAY_KEY, Data.Gameplay);
            }
            catch (Exception e)
            {
                Debug.LogError($"SaveManager: Failed to save. {e.Message}");
            }
        }

        /// <summary>
        /// Loads game data from disk.
        /// </summary>
        public void Load()
        {
            try
            {
                // The default is returned when the key is missing; the null check covers a stored
                // null.
                Data = DataManager.Load(GAME_DATA_KEY, new GameData());
                if (Data == null)
                {
                    Data = new GameData();
                }
                Data.Gameplay = DataManager.Load(GAMEPLAY_KEY, Data.Gameplay) ?? Data.Gameplay;
            }
            catch (Exception e)
            {
                Debug.LogWarning($"SaveManager: Failed to load, using defaults. {e.Message}");
                Data = new GameData();
            }

            // The auto-saver is handed each new Data object, so it never writes back a replaced one.
            if (_enableAutoSave)
            {
                RegisterAutoSave();
            }
        }

        /// <summary>
        /// Quick save for mid-game progress.
        /// </summary>
        public void SaveGameplay()
        {
            // Nothing is written when there is no data or no gameplay section.
            if (Data?.Gameplay == null)
            {
                return;
            }

            try
            {
                DataManager.Save(GAMEPLAY_KEY, Data.Gameplay);
            }
            catch (Exception e)
            {
                Debug.LogError($"SaveManager: Failed to save gameplay. {e.Message}");
            }
        }

        /// <summary>
        /// Deletes all save data.
        /// </summary>
        public void DeleteSave()
        {
            try
            {
                DataManager.Delete(GAME_DATA_KEY);
                DataManager.Delete(GAMEPLAY_KEY);
                // Data is reset only after both deletes return without throwing.
                Data = new GameData();
                if (_enableAutoSave)
                {
                    RegisterAutoSave();
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"SaveManager: Failed to delete saves. {e.Message}");
            }
        }

        /// <summary>
        /// Checks if any save data exists.
        /// </summary>
        public bool HasSaveData()
        {
            return SaveDataPro.DataManager.DataManager.Exists(GAME_DATA_KEY);
        }

        private void RegisterAutoSave()
        {
            SaveDataProConfig config = SaveDataProConfig.Instance;
            // This sets the shared SaveDataPro config instance.
            config.enableAutoSave = true;
            config.autoSaveInterval = _autoSaveInterval;

            AutoSaveManager.Instance.Register(Data, GAME_DATA_KEY);
        }

        /// <summary>
        /// Gets a JSON representation of the current save data (for debugging).
        /// </summary>
        public string ExportToJson()
        {
            // Callers get an empty JSON object rather than null when no data is loaded.
            if (Data == null)
            {
                return "{}";
            }

            return JsonUtility.ToJson(Data, prettyPrint: true);
        }

        /// <summary>
        /// Gets all saved key names.
        /// </summary>
        public string[] GetAllSavedKeys()
        {
            return SaveDataPro.DataManager.DataManager.GetAllKeys();
        }
    }
}
