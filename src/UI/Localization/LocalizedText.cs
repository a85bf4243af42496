/*
 * Subscription follows the enabled state: OnEnable binds to LanguageChangedEvent and OnDisable
 * unbinds. A label that was disabled during a language change therefore keeps its old text after
 * it is enabled again, until the key is set again or it gets another language change.
 */
using Core.Events;
using Core.Localization;
using TMPro;
using UnityEngine;

namespace UI.Localization
{
    /// <summary>
    /// Writes the translation of its key into the TextMeshProUGUI on its object: on Start, when the key
    /// is set and when the language changes.
    /// </summary>
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class LocalizedText : MonoBehaviour
    {
        [SerializeField] private string _localizationKey;

        private TextMeshProUGUI _text;
        private IEventBinding<LanguageChangedEvent> _languageChangedBinding;

        public string LocalizationKey
        {
            get => _localizationKey;
            set
            {
                _localizationKey = value;
                Refresh();
            }
        }

        private void OnEnable()
        {
            _languageChangedBinding = EventBus<LanguageChangedEvent>.Bind(OnLanguageChanged);
        }

        private void OnDisable()
        {
            _languageChangedBinding?.Unbind();
        }

        private void Start()
        {
            Refresh();
        }

        private void OnLanguageChanged(LanguageChangedEvent evt)
        {
            Refresh();
        }

        private void Refresh()
        {
            // Looked up on first use, because the key setter can run before Start.
            if (_text == null) _text = GetComponent<TextMeshProUGUI>();
            if (_text == null) return;

            // Without a LocalizationManager, the raw key is shown.
            _text.text = LocalizationManager.Instance != null
                ? LocalizationManager.Instance.GetTranslation(_localizationKey)
                : _localizationKey;
        }
    }
}
