using Core;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UI
{
    /// <summary>
    /// Controls the behavior of the game settings UI buttons.
    /// Обрабатывает пауза/возобновление игры и возврат в главное меню.
    /// </summary>
    public class GameSettingsController : MonoBehaviour
    {
        [Header("Scene Navigation")]
        [SerializeField] private string _mainMenuSceneName = "MainMenu";

        [Header("Time Scale")]
        [SerializeField] private bool _manageTimeScale = true;
        /// <summary>
        /// Holds the scale to restore on resume; starts at 1 so a resume without a pause runs at
        /// normal speed.
        /// </summary>
        private float _savedTimeScale = 1f;

        private void Start()
        {
            // Устанавливаем базовый Time.timeScale = 1 при входе в игру
            if (_manageTimeScale)
            {
                _savedTimeScale = 1f;
                Time.timeScale = 1f;
            }
        }

        /// <summary>
        /// Pauses the game by setting Time.timeScale to 0.
        /// </summary>
        public void PauseGame()
        {
            if (!_manageTimeScale)
                return;

            // Сначала сохраняем текущий timeScale
            _savedTimeScale = Time.timeScale > 0f ? Time.timeScale : 1f;
            Time.timeScale = 0f;
        }

        /// <summary>
        /// Resumes the game by restoring the previous Time.timeScale.
        /// </summary>
        public void ResumeGame()
        {
            if (!_manageTimeScale)
                return;

            // Восстанавливаем сохранённое значение timeScale
            Time.timeScale = _savedTimeScale;
        }

        /// <summary>
        /// Toggles pause state.
        /// </summary>
        public void TogglePause()
        {
            if (!_manageTimeScale)
                return;

            // Approximately is used because timeScale is a float; a scale of exactly zero counts
            // as paused.
            if (Mathf.Approximately(Time.timeScale, 0f))
            {
                ResumeGame();
            }
            else
            {
                PauseGame();
            }
        }

        /// <summary>
        /// Returns to the main menu scene.
        /// </summary>
        public void ReturnToMainMenu()
        {
            // Reset before leaving so the menu is not loaded with time frozen from a pause.
            if (_manageTimeScale)
            {
                Time.timeScale = 1f;
            }

            // Use the centralized UI controller to return to the main shell
            if (UnifiedUIController.Instance != null)
            {
                UnifiedUIController.Instance.GoToMainMenu();
            }
            else if (SceneLoader.Instance != null)
            {
                // Fallback to scene load if the controller is missing
                SceneLoader.Instance.LoadScene(_mainMenuSceneName);
            }
            else
            {
                SceneManager.LoadScene(_mainMenuSceneName);
            }
        }
    }
}
