using Core.Events;
using Core.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace Examples
{
    /// <summary>
    /// Example component showing how to use LocalizationManager to switch languages.
    /// Attach this to any GameObject and assign UI Buttons in the inspector.
    /// </summary>
    public class LanguageSwitcherExample : MonoBehaviour
    {
        [Header("UI Elements")]
        [SerializeField] private Button _englishButton;
        [SerializeField] private Button _russianButton;

        /// <summary>
        /// Listeners are added in Start, not OnEnable, so they are bound once; adding them on each
        /// enable would stack duplicate handlers.
        /// </summary>
        private void Start()
        {
            // Bind button listeners
            if (_englishButton != null)
            {
                _englishButton.onClick.AddListener(() => SwitchToLanguage(Language.English));
            }

            if (_russianButton != null)
            {
                _russianButton.onClick.AddListener(() => SwitchToLanguage(Language.Russian));
            }

            // Update button highlight
            UpdateButtonHighlight();
        }

        /// <summary>
        /// Bound in OnEnable and unbound in OnDisable so a disabled switcher does not repaint its
        /// buttons, and the handler never outlives this object.
        /// </summary>
        private void OnEnable()
        {
            // Subscribe to language changes to update UI
            EventBus<LanguageChangedEvent>.Bind(OnLanguageChanged);
        }

        private void OnDisable()
        {
            EventBus<LanguageChangedEvent>.Unbind(OnLanguageChanged);
        }

        /// <summary>
        /// Switch to the specified language
        /// </summary>
        private void SwitchToLanguage(Language language)
        {
            // Without a manager the click only logs; the highlight stays as it was.
            if (LocalizationManager.Instance == null)
            {
                Debug.LogError("[LanguageSwitcher] LocalizationManager not found!");
                return;
            }

            // The highlight is not updated here; it follows from the LanguageChangedEvent this
            // component listens for.
            LocalizationManager.Instance.SwitchLanguage(language);
            Debug.Log($"[LanguageSwitcher] Switched to {language}");
        }

        /// <summary>
        /// Called when language changes
        /// </summary>
        private void OnLanguageChanged(LanguageChangedEvent evt)
        {
            UpdateButtonHighlight();
        }

        /// <summary>
        /// Highlights the button for the currently selected language
        /// </summary>
        private void UpdateButtonHighlight()
        {
            // With no manager, buttons keep whatever ColorBlock they were authored with.
            if (LocalizationManager.Instance == null)
                return;

            var currentLang = LocalizationManager.Instance.CurrentLanguage;

            if (_englishButton != null)
            {
                // ColorBlock is a struct, so it must be copied, changed and assigned back; editing
                // colors in place would not reach the button.
                var colors = _englishButton.colors;
                colors.normalColor = currentLang == Language.English ? _selectedColor : _normalColor;
                _englishButton.colors = colors;
            }

            if (_russianButton != null)
            {
                var colors = _russianButton.colors;
                colors.normalColor = currentLang == Language.Russian ? _selectedColor : _normalColor;
                _russianButton.colors = colors;
            }
        }

        [Header("Optional: Highlight Current Language")]
        [SerializeField] private Color _selectedColor = Color.green;
        [SerializeField] private Color _normalColor = Color.white;
    }
}
