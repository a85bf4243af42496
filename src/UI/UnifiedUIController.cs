using Core;
using Core.Events;
using Core.UI;
using Gameplay.Core;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// The game's UI shell, kept across scenes: scene changes from the menus, the gameplay lock held
    /// by overlays, the game-over panel on defeat and the card reward of a won fight.
    /// </summary>
    public class UnifiedUIController : MonoBehaviour
    {
        [Header("Scenes")]
        [SerializeField] private string _mainMenuSceneName = "MainMenu";
        [SerializeField] private string _gameSceneName = "Game";

        [Header("Screens")]
        [SerializeField] private UIScreen _settingsScreen;

        public static UnifiedUIController Instance { get; private set; }

        /// <summary>True while any gameplay lock is held.</summary>
        public static bool IsGameplayBlocked => Instance != null && Instance._gameplayLocks > 0;

        private int _gameplayLocks;
        private IEventBinding<CombatEndedEvent> _combatEndedBinding;

        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            DontDestroyOnLoad(gameObject);
        }

        private void OnEnable()
        {
            _combatEndedBinding = EventBus<CombatEndedEvent>.Bind(OnCombatEnded);
        }

        private void OnDisable()
        {
            _combatEndedBinding?.Unbind();
        }

        private void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
        }

        /// <summary>Takes (true) or releases (false) one gameplay lock.</summary>
        public void SetGameplayLock(bool locked)
        {
            _gameplayLocks = locked ? _gameplayLocks + 1 : Mathf.Max(0, _gameplayLocks - 1);
        }

        /// <summary>Drops every gameplay lock.</summary>
        public void ForceUnlockGameplay()
        {
            _gameplayLocks = 0;
        }

        public void StartGame()
        {
            Debug.Log("[UnifiedUIController] Starting a new run");
            RunManager.Instance.StartNewRun();
            SceneLoader.Instance.LoadScene(_gameSceneName);
        }

        public void OpenSettings()
        {
            UIManager.Instance.OpenScreen(_settingsScreen);
        }

        public void QuitGame()
        {
            Debug.Log("[UnifiedUIController] Quit");
            Application.Quit();
        }

        public void GoToMainMenu()
        {
            Time.timeScale = 1f;
            SceneLoader.Instance.LoadScene(_mainMenuSceneName);
        }

        /// <summary>Locks gameplay and raises the defeat GameOverEvent that shows the game-over panel.</summary>
        public void ShowGameOver()
        {
            SetGameplayLock(true);
            EventBus<GameOverEvent>.Raise(new GameOverEvent(false));
        }

        /// <summary>
        /// A won fight with a reward pool adds one card from it to the run deck and clears the node.
        /// </summary>
        private void OnCombatEnded(CombatEndedEvent evt)
        {
            if (!evt.IsVictory || evt.RewardPool == null) return;

            var card = evt.RewardPool.GetRandomCard();
            RunManager.Instance.AddCardToDeck(card);
            RunManager.Instance.CompleteNode();
            Debug.Log($"[UnifiedUIController] Reward card: {(card != null ? card.id : "none")}");
        }
    }
}
