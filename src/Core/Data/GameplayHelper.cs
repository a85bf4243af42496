/*
 * Static facade over SaveManager.Instance.Data.Gameplay. Each mutator changes the record and then
 * saves immediately through SaveGameplay, while getters return defaults when no data is loaded.
 * Levels are 1-based in CurrentLevel but stored in 0-based UnlockedLevels slots.
 */
using UnityEngine;
using Core.Data;

namespace Core.Data
{
    public static class GameplayHelper
    {
        /// <summary>
        /// Re-read on every access, so each call sees the current save data. It is null when
        /// SaveManager.Instance or its Data is missing, which turns mutators into no-ops.
        /// </summary>
        private static GameplayData Gameplay => SaveManager.Instance?.Data?.Gameplay;

        // COINS
        public static void AddCoins(int amount)
        {
            if (Gameplay == null) return;
            // Adds the amount as given. Unlike SetCoins, there is no clamp at zero.
            Gameplay.Coins += amount;
            SaveManager.Instance.SaveGameplay();
        }

        public static bool SpendCoins(int amount)
        {
            if (Gameplay == null) return false;
            // With 50 coins, SpendCoins(80) returns false and leaves Coins at 50 without saving.
            if (Gameplay.Coins < amount) return false;
            Gameplay.Coins -= amount;
            SaveManager.Instance.SaveGameplay();
            return true;
        }

        public static int GetCoins() => Gameplay?.Coins ?? 0;

        public static void SetCoins(int amount)
        {
            if (Gameplay == null) return;
            // A negative request such as -5 stores 0.
            Gameplay.Coins = Mathf.Max(0, amount);
            SaveManager.Instance.SaveGameplay();
        }

        // LEVELS
        public static int GetCurrentLevel() => Gameplay?.CurrentLevel ?? 1;

        public static void SetCurrentLevel(int level)
        {
            if (Gameplay == null) return;
            // Values below 1 are stored as 1, matching the default returned when no data exists.
            Gameplay.CurrentLevel = Mathf.Max(1, level);
            SaveManager.Instance.SaveGameplay();
        }

        public static void CompleteLevel()
        {
            if (Gameplay == null) return;
            // CurrentLevel always advances; level N sits in slot N - 1 (level 1 in slot 0), so with
            // 10 slots, completing at 10 sets CurrentLevel to 11 and unlocks nothing.
            int nextLevel = Gameplay.CurrentLevel + 1;
            if (nextLevel - 1 < Gameplay.UnlockedLevels.Length)
                Gameplay.UnlockedLevels[nextLevel - 1] = true;
            Gameplay.CurrentLevel = nextLevel;
            SaveManager.Instance.SaveGameplay();
        }

        public static bool IsLevelUnlocked(int level)
        {
            if (Gameplay == null) return false;
            // Takes a slot index, not a level number: IsLevelUnlocked(0) asks about level 1.
            // Indices outside 0–9 return false.
            if (level < 0 || level >= Gameplay.UnlockedLevels.Length) return false;
            return Gameplay.UnlockedLevels[level];
        }

        public static void UnlockLevel(int level)
        {
            if (Gameplay == null) return;
            // Uses the same slot index as IsLevelUnlocked. An out-of-range index is ignored
            // without saving.
            if (level < 0 || level >= Gameplay.UnlockedLevels.Length) return;
            Gameplay.UnlockedLevels[level] = true;
            SaveManager.Instance.SaveGameplay();
        }

        // SCORES
        public static bool UpdateHighScore(int score)
        {
            if (Gameplay == null) return false;
            // Only a strictly higher score is stored and saved; an equal score returns false.
            if (score > Gameplay.HighScore)
            {
                Gameplay.HighScore = score;
                SaveManager.Instance.SaveGameplay();
                return true;
            }
            return false;
        }

        public static int GetHighScore() => Gameplay?.HighScore ?? 0;

        public static void AddPlayTime(int seconds)
        {
            if (Gameplay == null) return;
            Gameplay.TotalPlayTime += seconds;
            SaveManager.Instance.SaveGameplay();
        }

        public static int GetTotalPlayTime() => Gameplay?.TotalPlayTime ?? 0;

        public static string GetFormattedPlayTime()
        {
            int totalSeconds = GetTotalPlayTime();
            // For example, 3725 seconds gives 1 hour, 2 minutes and 5 seconds, formatted as
            // "01:02:05". D2 is a minimum width, so 100 or more hours prints in full.
            int hours = totalSeconds / 3600;
            int minutes = (totalSeconds % 3600) / 60;
            int seconds = totalSeconds % 60;
            return $"{hours:D2}:{minutes:D2}:{seconds:D2}";
        }

        //ITEMS & ACHIEVEMENTS
        public static void UnlockItem(string itemId)
        {
            if (Gameplay == null) return;
            // A duplicate ID is ignored and triggers no save.
            if (Gameplay.UnlockedItems.Contains(itemId)) return;

            Gameplay.UnlockedItems.Add(itemId);
            SaveManager.Instance.SaveGameplay();
        }

        public static bool IsItemUnlocked(string itemId) => Gameplay?.UnlockedItems?.Contains(itemId) ?? false;

        public static bool UnlockAchievement(string achievementId)
        {
            if (Gameplay == null) return false;
            // A duplicate returns false without saving, so true means this call added it.
            if (Gameplay.Achievements.Contains(achievementId)) return false;

            Gameplay.Achievements.Add(achievementId);
            SaveManager.Instance.SaveGameplay();
            return true;
        }

        public static bool HasAchievement(string achievementId) => Gameplay?.Achievements?.Contains(achievementId) ?? false;
        public static int GetAchievementCount() => Gameplay?.Achievements?.Count ?? 0;

        public static void ResetProgress()
        {
            if (SaveManager.Instance?.Data == null) return;
            // Replaces only the gameplay record with fresh defaults. ActiveTraitIds on GameData is
            // left unchanged.
            SaveManager.Instance.Data.Gameplay = new GameplayData();
            SaveManager.Instance.SaveGameplay();
        }
    }
}
