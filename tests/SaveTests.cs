// Save and progress: SaveManager and GameplayHelper as the example runs them, a round trip through disk, then
// the clamps, duplicates and error paths the progress rests on.
using System.IO;
using Core.Data;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// SaveManager and GameplayHelper are run end to end here. Each progress call writes the
    /// gameplay file at once, while the full game file is written only on quit, auto-save or pause.
    /// What survives a restart is read back from these files, and the last two tests check the
    /// clamps, the duplicate rules and a corrupt file.
    /// </summary>
    public class SaveTests : GameTest
    {
        /// <summary>
        /// This reads the in-memory gameplay part of SaveManager's data directly, so a count with
        /// no helper getter (unlocked items) can still be checked.
        /// </summary>
        private static GameplayData Progress => SaveManager.Instance.Data.Gameplay;
        /// <summary>
        /// This builds persistentDataPath/SaveData/&lt;key&gt;.json, so "game_data" becomes
        /// .../SaveData/game_data.json; the tests read these files to see what reached disk rather
        /// than memory.
        /// </summary>
        private static string SaveFile(string key) => Path.Combine(Application.persistentDataPath, "SaveData", key + ".json");

        [Fact]
        public void ProgressIsSavedAtOnceAndComesBackAfterARestart()
        {
            StartAtMenu();
            Run("call GameplayHelper.AddCoins 50", "call GameplayHelper.CompleteLevel", "call GameplayHelper.UnlockItem sword",
                "call GameplayHelper.UnlockAchievement first", "call GameplayHelper.UpdateHighScore 300");
            Assert.Contains("\"Coins\": 50", File.ReadAllText(SaveFile("gameplay_progress")));
            // Only the quick gameplay file exists so far, and it does not count as save data until
            // the full game_data file has been written.
            Assert.False(SaveManager.Instance.HasSaveData());
            // Reset drops the running game, so the next StartGame starts from nothing but the
            // files on disk.
            Host.Reset();
            StartGame(); // ended without a full save: the quick save is read back
            Assert.Equal(50, GameplayHelper.GetCoins());

            // Quitting writes the full save, after which both keys are listed in this order.
            Run("quit");
            Assert.Equal(new[] { "game_data", "gameplay_progress" }, SaveManager.Instance.GetAllSavedKeys());
            Host.Reset();
            StartGame();
            Assert.True(SaveManager.Instance.HasSaveData());
            // One CompleteLevel moves the level from 1 to 2, and the four values are compared in a
            // single tuple.
            Assert.Equal((50, 2, true, 300), (GameplayHelper.GetCoins(), GameplayHelper.GetCurrentLevel(),
                GameplayHelper.IsLevelUnlocked(1), GameplayHelper.GetHighScore())); // level 2 sits in slot 1
            Assert.True(GameplayHelper.IsItemUnlocked("sword") && GameplayHelper.HasAchievement("first"));
            Assert.Contains("\"Coins\": 50", SaveManager.Instance.ExportToJson());

            // DeleteSave removes every saved key and resets the in-memory data, so coins read 0
            // before anything is written again.
            SaveManager.Instance.DeleteSave();
            Assert.Empty(SaveManager.Instance.GetAllSavedKeys());
            Assert.Equal(0, GameplayHelper.GetCoins());
            Run("wait 301"); // the auto-save writes the new, empty data
            Assert.Contains("\"Coins\": 0", File.ReadAllText(SaveFile("game_data")));
        }

        [Fact]
        public void CoinsAndLevelsClampAndRepeatsChangeNothing()
        {
            StartGame();
            // A negative amount clamps to 0.
            GameplayHelper.SetCoins(-5);
            Assert.Equal(0, GameplayHelper.GetCoins());
            GameplayHelper.AddCoins(50);
            // Spending more than is held fails and leaves the 50 untouched, while spending exactly
            // 50 succeeds and leaves 0.
            Assert.False(GameplayHelper.SpendCoins(51));
            Assert.True(GameplayHelper.SpendCoins(50));
            Assert.Equal(0, GameplayHelper.GetCoins());

            // A level below 1 clamps to 1.
            GameplayHelper.SetCurrentLevel(0);
            Assert.Equal(1, GameplayHelper.GetCurrentLevel());
            GameplayHelper.SetCurrentLevel(10);
            GameplayHelper.CompleteLevel(); // level 11 has no slot: it advances, nothing unlocks, nothing throws
            Assert.Equal(11, GameplayHelper.GetCurrentLevel());
            // Slots 10 and -1 lie outside the slots and read false, and slot 9 (level 10) stays
            // locked, because SetCurrentLevel itself unlocks nothing.
            Assert.False(GameplayHelper.IsLevelUnlocked(10) || GameplayHelper.IsLevelUnlocked(-1) || GameplayHelper.IsLevelUnlocked(9));
            // Level 12 is out of range, and the test passes only because this call does not throw.
            GameplayHelper.UnlockLevel(12);

            // A score counts as a new high score only when it beats the current one, so an equal
            // 100 returns false.
            Assert.True(GameplayHelper.UpdateHighScore(100));
            Assert.False(GameplayHelper.UpdateHighScore(100));
            Assert.True(GameplayHelper.UnlockAchievement("a"));
            Assert.False(GameplayHelper.UnlockAchievement("a"));
            GameplayHelper.UnlockItem("sword");
            // Unlocking the same item twice stores it once, just as the repeated achievement is
            // rejected.
            GameplayHelper.UnlockItem("sword");
            Assert.Equal((1, 1), (GameplayHelper.GetAchievementCount(), Progress.UnlockedItems.Count));
            // 3725 s is 1 h, 2 min and 5 s, which formats as 01:02:05.
            GameplayHelper.AddPlayTime(3725);
            Assert.Equal("01:02:05", GameplayHelper.GetFormattedPlayTime());

            // ResetProgress clears only the gameplay part and writes its file, so a trait added
            // outside it survives.
            SaveManager.Instance.Data.ActiveTraitIds.Add("trait");
            GameplayHelper.ResetProgress();
            Assert.Equal((1, 0, 0), (GameplayHelper.GetCurrentLevel(), GameplayHelper.GetHighScore(), GameplayHelper.GetAchievementCount()));
            Assert.Contains("\"CurrentLevel\": 1", File.ReadAllText(SaveFile("gameplay_progress")));
            Assert.Single(SaveManager.Instance.Data.ActiveTraitIds);
        }

        [Fact]
        public void ABrokenSaveLoadsDefaultsAndAutoSaveAndPauseWriteTheGame()
        {
            // WriteAllText does not create folders, so the SaveData directory is made first.
            Directory.CreateDirectory(Path.GetDirectoryName(SaveFile("game_data")));
            // Text that is not valid JSON makes the load fail and fall back to defaults.
            File.WriteAllText(SaveFile("game_data"), "{ not json");
            StartGame();
            Assert.True(Logged("SaveManager: Failed to load, using defaults."));
            Assert.Equal(0, GameplayHelper.GetCoins());

            GameplayHelper.AddCoins(7); // writes only the gameplay file
            Assert.Equal("{ not json", File.ReadAllText(SaveFile("game_data")));
            // At 299 s the auto-save interval has not yet passed, so game_data still holds the
            // broken text.
            Run("wait 299");
            Assert.Equal("{ not json", File.ReadAllText(SaveFile("game_data")));
            Run("wait 2"); // the auto-save interval (300 s) has passed
            Assert.Contains("\"Coins\": 7", File.ReadAllText(SaveFile("game_data")));

            GameplayHelper.AddCoins(1);
            // Resuming (false) writes nothing and the file still shows 7, while pausing (true)
            // writes the full save with the newer 8.
            Host.ApplicationPause(false);
            Assert.Contains("\"Coins\": 7", File.ReadAllText(SaveFile("game_data")));
            Host.ApplicationPause(true);
            Assert.Contains("\"Coins\": 8", File.ReadAllText(SaveFile("game_data")));
        }
    }
}
