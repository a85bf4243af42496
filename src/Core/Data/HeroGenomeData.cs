/*
 * A serializable save record for a hero. Version and generation start at 1, health and energy
 * start at 0, and the deck and trait lists start empty; the constructor repeats the field
 * defaults.
 */
using System;
using System.Collections.Generic;

namespace Core.Data
{
    [Serializable]
    public class HeroGenomeData
    {
        public int SaveVersion = 1;
        public int Generation = 1;
        public int CurrentHP;
        public int MaxHP;
        public int Energy;
        public List<CardSaveData> DeckState = new();
        public List<string> ActiveTraits = new();

        public HeroGenomeData()
        {
            SaveVersion = 1;
            Generation = 1;
            CurrentHP = 0;
            MaxHP = 0;
            Energy = 0;
            DeckState = new List<CardSaveData>();
            ActiveTraits = new List<string>();
        }
    }
}
