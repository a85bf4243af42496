// HUD and results: the Game scene's GameHUDController, EndGamePanelAnimator, GameResultUI and
// GameSettingsController driven by GameFlowManager's F1/F2 and the buttons, then the lock, restart and pause rules.
using Core.Events;
using Gameplay.Core;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class HudTests : GameTest
    {
        /// <summary>
        /// Reads the text of a TextMeshPro label found by its path.
        /// </summary>
        private static string Text(string path) => Find<TextMeshProUGUI>(path).text;
        /// <summary>
        /// A panel counts as shown only if its own object is active, whatever its parents are.
        /// </summary>
        private static bool Shown(string panel) => Host.Find("HUD/" + panel).activeSelf;
        private static string Scene => SceneManager.GetActiveScene().name;

        [Fact]
        public void F1ShowsTheVictoryPanelAnimatedAndItsMenuButtonLeavesTheFight()
        {
            StartFight();
            Run("call GameHUDController.SetScore 120");
            // The score label shows the number set, and the level label starts at 1.
            Assert.Equal(("120", "1"), (Text("HUD/Score"), Text("HUD/Level")));

            Run("key f1", "wait 0.3");
            var group = Find<CanvasGroup>("HUD/VictoryPanel");
            // At 0.3 s the panel is partly faded in, and its window has not started to grow.
            Assert.InRange(group.alpha, 0.1f, 0.9f);
            Assert.Equal(Vector3.zero, Host.Find("VictoryPanel/Window").transform.localScale);
            // This click comes while the panel is still animating, so the scene stays Game after
            // the wait.
            Run("click VictoryPanel/Window/MenuButton", "wait 1.5"); // not clickable while it animates
            Assert.Equal("Game", Scene);
            Assert.Equal((1f, Vector3.one, true), (group.alpha, Host.Find("VictoryPanel/Window").transform.localScale, group.interactable));
            Assert.False(Shown("GameOverPanel"));

            Run("click VictoryPanel/Window/MenuButton", "wait 1.5");
            Assert.Equal("MainMenu", Scene);
        }

        [Fact]
        public void ADefeatLocksPlayUntilRestartReloadsTheStageWithANewRun()
        {
            StartFight();
            // A full 100 damage leaves the run at 0 HP before the game-over panel is raised.
            RunManager.Instance.TakeDamage(100);
            UnifiedUIController.Instance.ShowGameOver(); // as TurnManager ends a lost fight
            Assert.True(Shown("GameOverPanel"));
            Run("key f1", "wait 1.3");
            Assert.False(Shown("VictoryPanel")); // F1/F2 are ignored while gameplay is locked

            Run("click GameOverPanel/Window/RestartButton", "wait 1");
            // Two stage-start log lines mean the restart ran the stage a second time.
            Assert.Equal(2, Host.Log.FindAll(l => l.Contains("[GameFlowManager] Stage started")).Count);
            // The HP is back at 100, so the restart also began a new run.
            Assert.Equal(100, RunManager.Instance.CurrentHP);
            Assert.False(Shown("GameOverPanel"));
            Run("key f2");
            Assert.True(Shown("GameOverPanel"));

            // A new level hides the game-over panel and updates the level label.
            EventBus<LevelStartedEvent>.Raise(new LevelStartedEvent(3));
            Assert.False(Shown("GameOverPanel"));
            Assert.Equal("3", Text("HUD/Level"));
        }

        [Fact]
        public void PauseKeepsTheScaleToRestoreAndTheMenuButtonUnpauses()
        {
            StartFight();
            // The time scale is set to 0.5, away from the default, so the test can see which scale
            // a resume brings back.
            Time.timeScale = 0.5f;
            Run("click PauseButton");
            Assert.Equal(0f, Time.timeScale);
            Run("click ResumeButton");
            Assert.Equal(0.5f, Time.timeScale);
            // The toggle follows the same rule as the two buttons.
            Run("click PauseToggle");
            Assert.Equal(0f, Time.timeScale);
            Run("click PauseToggle");
            Assert.Equal(0.5f, Time.timeScale);
            Run("click PauseButton", "click PauseButton", "click ResumeButton"); // a pause never saves 0 to resume to
            // The resume gives 1, not the earlier 0.5, so the second pause, seeing zero, stored 1
            // as the scale to go back to.
            Assert.Equal(1f, Time.timeScale);

            // The second score comes while the first animation is still running, and the label
            // still ends at its normal scale.
            Run("call GameHUDController.SetScore 1", "wait 0.05", "call GameHUDController.SetScore 2", "wait 0.3");
            Assert.Equal(Vector3.one, Host.Find("HUD/Score").transform.localScale);

            Run("click PauseButton", "click PauseMenu/MenuButton", "wait 1.5");
            // Leaving through the pause menu sets the time scale back to 1, so the menu scene does
            // not start frozen.
            Assert.Equal((1f, "MainMenu"), (Time.timeScale, Scene));
        }
    }
}
