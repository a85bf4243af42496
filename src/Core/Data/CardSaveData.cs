/*
 * Serializable record of one card: an ID string plus an upgrade level that defaults to 0.
 */
using System;

namespace Core.Data
{
    [Serializable]
    public class CardSaveData
    {
        public string CardID;
        public int UpgradeLevel = 0;
        public CardSaveData() { }
        public CardSaveData(string cardID, int upgradeLevel = 0)
        {
            CardID = cardID;
            UpgradeLevel = upgradeLevel;
        }
    }
}
