using Core.Events;
using Cysharp.Threading.Tasks;
using UI;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Core
{
    /// <summary>
    /// Manages the overall stage/level flow and debug controls.
    /// </summary>
    public class GameFlowManager : MonoBehaviour
    {
        [Header("Starting Stage")]
        [SerializeField] private int _startingStage = 1;
        [SerializeField] private string _startingStageName = "Level 1";

        public static GameFlowManager Instance { get; private set; }

        private void Awake()
        {
            // First instance wins; a later copy destroys its whole GameObject, not just this
            // component.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
        }

        private async void Start()
        {
            // Waiting one frame lets other objects subscribe in their own Start before the stage
            // events fire.
            await UniTask.Yield(); //Give some time for listners to set up

            EventBus<StageStartedEvent>.Raise(new StageStartedEvent(_startingStage, _startingStageName));

            //Backward compat — old code subscribing to LevelStartedEvent still works
            EventBus<LevelStartedEvent>.Raise(new LevelStartedEvent(_startingStage));
            // Both events always carry the same stage number, so old and new listeners see one
            // stage.
            Debug.Log($"[GameFlowManager] Stage started: #{_startingStage} \"{_startingStageName}\"");

            // RunManager is kept across scenes, so a reloaded stage after a defeat starts a new run.
            var run = Gameplay.Core.RunManager.Instance;
            if (run != null && (!run.IsPlayerAlive() || run.CurrentDeck.Count == 0)) run.StartNewRun();
            // The enemies registered themselves in their Start during the frame waited above.
            Gameplay.Combat.TurnManager.Instance?.InitializeCombat();
        }

        private void Update()
        {
            HandleDebugInput();
        }

        /// <summary>
        /// Debug input: F1 = victory, F2 = defeat.
        /// </summary>
        private void HandleDebugInput()
        {
            // Don't fire during cutscenes, pause, or overlays — stale win/lose would
            // otherwise trigger defeat if GameBoy HP was 0 during cutscene transitions.
            if (UnifiedUIController.IsGameplayBlocked)
                return;

            var keyboard = Keyboard.current;
            // No keyboard device is present on some platforms; skip rather than throw.
            if (keyboard == null) return;

            if (keyboard.f1Key.wasPressedThisFrame)
            {
                Debug.Log("[GameFlowManager] DEBUG: Victory triggered (F1)");
                EventBus<GameOverEvent>.Raise(new GameOverEvent(victory: true));
            }

            if (keyboard.f2Key.wasPressedThisFrame)
            {
                Debug.Log("[GameFlowManager] DEBUG: Defeat triggered (F2)");
                EventBus<GameOverEvent>.Raise(new GameOverEvent(victory: false));
            }
        }
    }
}
