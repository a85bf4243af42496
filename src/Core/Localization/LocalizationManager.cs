// The translation table is the serialized _tables field, filled by the scene (the example reads
// src/Data/Localization.json over this component with JsonUtility.FromJsonOverwrite).
using System;
using System.Collections.Generic;
using Core.Events;
using UnityEngine;

namespace Core.Localization
{
    /// <summary>
    /// Kept across scenes. Translates keys into the current language and raises LanguageChangedEvent
    /// when the language is switched.
    /// </summary>
    public class LocalizationManager : MonoBehaviour
    {
        [SerializeField] private Language _defaultLanguage = Language.English;
        [SerializeField] private List<LanguageTable> _tables = new List<LanguageTable>();

        public static LocalizationManager Instance { get; private set; }

        public Language CurrentLanguage { get; private set; }

        private Dictionary<Language, Dictionary<string, string>> _lookup;

        [Serializable]
        private class LanguageTable
        {
            public Language Language;
            public List<LocalizationEntry> Entries = new List<LocalizationEntry>();
        }

        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            DontDestroyOnLoad(gameObject);
            CurrentLanguage = _defaultLanguage;
        }

        /// <summary>
        /// The text for key in the current language; a key with no entry gives the key back.
        /// </summary>
        public string GetTranslation(string key)
        {
            if (string.IsNullOrEmpty(key)) return key ?? string.Empty;

            // Built on first use, so the table may be filled any time before.
            if (_lookup == null) BuildLookup();

            return _lookup.TryGetValue(CurrentLanguage, out var entries) && entries.TryGetValue(key, out var value)
                ? value
                : key;
        }

        public void SwitchLanguage(Language language)
        {
            CurrentLanguage = language;
            Debug.Log($"[LocalizationManager] Language: {language}");
            EventBus<LanguageChangedEvent>.Raise(new LanguageChangedEvent(language));
        }

        private void BuildLookup()
        {
            _lookup = new Dictionary<Language, Dictionary<string, string>>();
            foreach (var table in _tables)
            {
                var entries = new Dictionary<string, string>();
                foreach (var entry in table.Entries)
                    entries[entry.Key] = entry.Value;
                _lookup[table.Language] = entries;
            }
        }
    }
}
