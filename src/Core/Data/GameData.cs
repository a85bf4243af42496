/*
 * Serializable save root holding gameplay progress, created fresh in the constructor, and a list
 * of trait ID strings.
 */
using System.Collections.Generic;

namespace Core.Data
{
    [System.Serializable]
    public class GameData
    {
        public GameplayData Gameplay; 

        public GameData() { Gameplay = new GameplayData(); }
        public List<string> ActiveTraitIds = new List<string>();
    }
}
