/*
 * Wires the main menu's UI Toolkit buttons and hides the menu root when play is pressed. OnEnable
 * finds the buttons by name under the document root and subscribes their handlers, and OnDisable
 * removes the same handlers, so the two must stay paired. Play, settings and quit go through the
 * UnifiedUIController singleton when it exists. Without it, play loads the game scene through
 * SceneLoader or else SceneManager, quit calls Application.Quit, and settings does nothing.
 */
using Core;
using UnityEngine;
using UnityEngine.UIElements;

namespace UI
{
    /// <summary>
    /// Управляет логикой главного меню с использованием UI Toolkit.
    /// </summary>
    [RequireComponent(typeof(UIDocument))]
    public class MainMenuController : MonoBehaviour
    {
        [Header("Scene Navigation")]
        [SerializeField] private string _gameSceneName = "Game";

        [Header("UI References")]
        [SerializeField] private UIDocument _uiDocument;

        private VisualElement _root;
        private Button _playButton;
        private Button _settingsButton;
        private Button _quitButton;

        /// <summary>
        /// Awake runs before OnEnable, so the document reference is filled from this GameObject,
        /// which RequireComponent ensures has one, before OnEnable reads its root.
        /// </summary>
        private void Awake()
        {
            if (_uiDocument == null)
            {
                _uiDocument = GetComponent<UIDocument>();
            }
        }

        private void OnEnable()
        {
            _root = _uiDocument.rootVisualElement;
            _playButton = _root.Q<Button>("PlayButton");
            _settingsButton = _root.Q<Button>("SettingsButton");
            // A button named QuitButton is preferred, then one named ExitButton; if neither
            // exists, no quit handler is attached.
            _quitButton = _root.Q<Button>("QuitButton") ?? _root.Q<Button>("ExitButton");

            if (_playButton != null)
                _playButton.clicked += OnPlayClicked;
            if (_settingsButton != null)
                _settingsButton.clicked += OnSettingsClicked;
            if (_quitButton != null)
                _quitButton.clicked += OnQuitClicked;
            
            // Re-enabling the component shows the menu again after OnPlayClicked hid it.
            SetMainMenuVisible(true);
        }

        private void OnDisable()
        {
            if (_playButton != null)
                _playButton.clicked -= OnPlayClicked;
            if (_settingsButton != null)
                _settingsButton.clicked -= OnSettingsClicked;
            if (_quitButton != null)
                _quitButton.clicked -= OnQuitClicked;
        }
        
        private void OnPlayClicked()
        {
            // The menu stops showing and taking clicks before navigation begins, so a second press
            // cannot start the game twice.
            SetMainMenuVisible(false);
            if (UnifiedUIController.Instance != null)
            {
                UnifiedUIController.Instance.StartGame();
            }
            else
            {
                if (SceneLoader.Instance != null)
                {
                    SceneLoader.Instance.LoadScene(_gameSceneName);
                }
                else
                {
                    UnityEngine.SceneManagement.SceneManager.LoadScene(_gameSceneName);
                }
            }
        }

        private void OnSettingsClicked()
        {
            if (UnifiedUIController.Instance != null)
            {
                UnifiedUIController.Instance.OpenSettings();
            }
        }

        private void OnQuitClicked()
        {
            if (UnifiedUIController.Instance != null)
            {
                UnifiedUIController.Instance.QuitGame();
            }
            else
            {
                Application.Quit();
            }
        }
        
        private void SetMainMenuVisible(bool visible)
        {
            // A null root means OnEnable has not run yet, so there is nothing to change.
            if (_root == null) return;
            if (visible)
            {
                _root.style.display = DisplayStyle.Flex;
                _root.visible = true;
                _root.pickingMode = PickingMode.Position;
            }
            else
            {
                // Display None takes the root out of layout, visible false hides it, and picking
                // Ignore stops pointer events; the other branch restores all three.
                _root.style.display = DisplayStyle.None;
                _root.visible = false;
                _root.pickingMode = PickingMode.Ignore;
            }
        }
    }
}
