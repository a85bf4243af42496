/*
 * Drives the in-game HUD: score and level text, a victory or defeat panel, and the HUD
 * CanvasGroup. While enabled it listens on the event bus for level starts and game over. A level
 * start hides both panels, clears the defeat-sound flag and writes the level number. A game over
 * shows the panel matching the result and raises a PlaySFXEvent with the configured clip and
 * volume. SetScore and SetLevel are public and write the text directly.
 */
using Core.Audio;
using Core.Events;
using TMPro;
using UnityEngine;
using DG.Tweening;

namespace UI
{
    /// <summary>
    /// Управляет игровым HUD: отображением очков, уровня и игровыми панелями (Victory/GameOver).
    /// </summary>
    public class GameHUDController : MonoBehaviour
    {
        [Header("Configuration")]
        [SerializeField] private GameConfig _config;

        [Header("Text References")]
        [Tooltip("TMP text for displaying score/points")]
        [SerializeField] private TextMeshProUGUI _scoreText;
        [Tooltip("TMP text for displaying current level")]
        [SerializeField] private TextMeshProUGUI _levelText;
        [Header("End Game Panels")]
        [SerializeField] private GameObject _victoryPanel;
        [SerializeField] private GameObject _gameOverPanel;
        [Header("Canvas Group")]
        [Tooltip("CanvasGroup for the HUD root.")]
        [SerializeField] private CanvasGroup _canvasGroup;

        /// <summary>
        /// Handles returned by Bind, kept so OnDisable can release exactly these subscriptions.
        /// </summary>
        private IEventBinding<GameOverEvent> _gameOverBinding;
        private IEventBinding<LevelStartedEvent> _levelStartedBinding;
        /// <summary>
        /// Lets the defeat sound play once across repeated defeat events until ResetPanels clears
        /// it, on enable or on level start.
        /// </summary>
        private bool _defeatSoundPlayed;

        private void OnEnable()
        {
            // Panels are hidden before subscribing, so a re-enabled HUD starts without a result
            // panel left over from an earlier round.
            ResetPanels();

            _gameOverBinding = EventBus<GameOverEvent>.Bind(OnGameOver);
            _levelStartedBinding = EventBus<LevelStartedEvent>.Bind(OnLevelStarted);
            if (_canvasGroup != null)
            {
                _canvasGroup.alpha = 1f;
                _canvasGroup.interactable = true;
                _canvasGroup.blocksRaycasts = true;
            }
            _defeatSoundPlayed = false;
        }

        private void OnDisable()
        {
            _gameOverBinding?.Unbind();
            _levelStartedBinding?.Unbind();
        }

        private void ResetPanels()
        {
            if (_victoryPanel != null)
                _victoryPanel.SetActive(false);
            if (_gameOverPanel != null)
                _gameOverPanel.SetActive(false);
            _defeatSoundPlayed = false;
            if (_canvasGroup != null)
            {
                _canvasGroup.alpha = 1f;
                _canvasGroup.interactable = true;
                _canvasGroup.blocksRaycasts = true;
            }
        }

        /// <summary>
        /// Each level start restores the HUD to its starting state, so a panel shown at the end of
        /// the previous level is hidden again.
        /// </summary>
        private void OnLevelStarted(LevelStartedEvent evt)
        {
            ResetPanels();
            if (_levelText != null)
                _levelText.text = evt.LevelNumber.ToString();
            if (_canvasGroup != null)
            {
                _canvasGroup.alpha = 1f;
                _canvasGroup.interactable = true;
                _canvasGroup.blocksRaycasts = true;
            }
        }

        /// <summary>
        /// Устанавливает отображаемые очки с анимацией пульсации.
        /// </summary>
        public void SetScore(int score)
        {
            if (_scoreText != null)
            {
                _scoreText.text = score.ToString();
                // DOKill stops any pulse still running and the scale is set back to one, so fast
                // score changes neither stack punches nor leave the scale off. The punch then adds
                // up to 0.2 per axis over 0.2 s, with 10 vibrations and elasticity 1.
                _scoreText.transform.DOKill();
                _scoreText.transform.localScale = Vector3.one;
                _scoreText.transform.DOPunchScale(Vector3.one * 0.2f, 0.2f, 10, 1f);
            }
        }

        /// <summary>
        /// Устанавливает отображаемый текущий уровень.
        /// </summary>
        public void SetLevel(int level)
        {
            if (_levelText != null)
            {
                _levelText.text = level.ToString();
            }
        }

        /// <summary>
        /// Обработчик события завершения игры — показывает панель победы или поражения и воспроизводит звук.
        /// </summary>
        private void OnGameOver(GameOverEvent evt)
        {
            if (evt.IsVictory)
            {
                if (_victoryPanel != null)
                    _victoryPanel.SetActive(true);

                // The victory sound has no once-only flag, so it is raised again for every victory
                // event received.
                if (_config != null && _config.victorySound != null)
                {
                    EventBus<PlaySFXEvent>.Raise(new PlaySFXEvent(_config.victorySound, null, _config.victoryVolume, 1f));
                }
            }
            else
            {
                if (_gameOverPanel != null)
                    _gameOverPanel.SetActive(true);
                if (!_defeatSoundPlayed)
                {
                    if (_config != null && _config.defeatSound != null)
                    {
                        EventBus<PlaySFXEvent>.Raise(new PlaySFXEvent(_config.defeatSound, null, _config.defeatVolume, 1f));
                    }
                    // The flag is set even when no clip is configured, so later defeat events stay
                    // silent until a reset.
                    _defeatSoundPlayed = true;
                }
            }
        }
    }
}
