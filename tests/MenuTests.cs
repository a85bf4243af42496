/*
 * Checks the main menu's buttons: Play hides the menu, starts a fresh run and loads the Game
 * scene; Settings opens and closes its screen through UIManager; Quit saves and stops the host.
 * The last test removes UnifiedUIController and checks that Play still changes scene without
 * starting a run, while Settings does nothing.
 */
using System.IO;
using Core.UI;
using Gameplay.Core;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class MenuTests : GameTest
    {
        [Fact]
        public void PlayHidesTheMenuStartsANewRunAndLoadsGame()
        {
            StartAtMenu();
            RunManager.Instance.StartNewRun();
            // An old run with 70 HP is left in place, so the full HP after Play proves a new run
            // was started.
            RunManager.Instance.TakeDamage(30); // a run left from before: Play must start afresh
            Assert.True(Host.ClickElement("PlayButton"));
            // ClickElement returns false when nothing can take the click, which shows the menu was
            // hidden by the first click.
            Assert.False(Host.ClickElement("PlayButton")); // hidden at once: a second click reaches nothing
            Run("wait 1.5");

            Assert.Equal("Game", SceneManager.GetActiveScene().name);
            Assert.Single(Host.Log, line => line.Contains("[UnifiedUIController] Starting a new run"));
            // A new run has the 10-card starting deck, full HP and a map.
            Assert.Equal(10, RunManager.Instance.CurrentDeck.Count);
            Assert.Equal(100, RunManager.Instance.CurrentHP);
            Assert.NotNull(RunManager.Instance.CurrentMap);
        }

        [Fact]
        public void SettingsOpensTheSettingsScreenAndBackClosesIt()
        {
            StartAtMenu();
            Run("click SettingsButton");
            // Look returns the screen as text, and the settings title shows up in it.
            Assert.Contains("Title  \"Settings\"", Host.Look());

            Run("click BackButton");
            Assert.False(Host.Find("UIManager/SettingsScreen").activeSelf);
            // Going back leaves no current screen.
            Assert.Null(UIManager.Instance.CurrentScreen);
        }

        [Fact]
        public void QuitSavesAndEndsTheProgram()
        {
            StartAtMenu();
            Run("click QuitButton");
            Assert.False(Host.IsRunning);
            // The save is written under the app's persistent data folder, in
            // SaveData/game_data.json.
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "SaveData", "game_data.json")));
        }

        [Fact]
        public void WithoutTheUIControllerPlayStillLoadsGameAndSettingsDoesNothing()
        {
            StartAtMenu();
            Object.Destroy(Host.Find("UnifiedUIController"));
            // One step lets the deferred Destroy finish before the clicks.
            Host.Step();
            Run("click SettingsButton");
            Assert.Null(UIManager.Instance.CurrentScreen);

            Run("click PlayButton", "wait 1.5");
            Assert.Equal("Game", SceneManager.GetActiveScene().name);
            // Without the controller, the scene still changes but no run is started.
            Assert.False(Logged("Starting a new run"));
        }
    }
}
