/*
 * Serializable progress record. The constructor repeats the field defaults and marks slot 0 of the
 * ten fixed UnlockedLevels slots true, so a new save starts with level 1 unlocked and nothing
 * else.
 */
using System.Collections.Generic;

namespace Core.Data
{
    [System.Serializable]
    public class GameplayData
    {
        public int CurrentLevel = 1;
        public int Coins = 0;
        public bool[] UnlockedLevels = new bool[10];
        public int HighScore = 0;
        public int TotalPlayTime = 0;
        public List<string> UnlockedItems = new List<string>();
        public List<string> Achievements = new List<string>();

        public GameplayData()
        {
            CurrentLevel = 1;
            Coins = 0;
            HighScore = 0;
            TotalPlayTime = 0;
            UnlockedLevels = new bool[10];
            UnlockedLevels[0] = true;
            UnlockedItems = new List<string>();
            Achievements = new List<string>();
        }
    }
}
