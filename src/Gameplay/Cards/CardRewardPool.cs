using System.Collections.Generic;
using UnityEngine;

namespace Gameplay.Cards
{
    [CreateAssetMenu(menuName = "Cursed/Card Reward Pool")]
    public class CardRewardPool : ScriptableObject
    {
        public List<CardData> commonCards;   // Обычные карты
        public List<CardData> uncommonCards; // Необычные карты
        public List<CardData> rareCards;     // Редкие карты

        /// <summary>
        /// Rarity odds: roll below 0.7 is common (70%), 0.7 to 0.95 uncommon (25%), the rest rare
        /// (5%).
        /// </summary>
        public CardData GetRandomCard()
        {
            // 1. Крутим "Колесо Фортуны":
            float roll = Random.value; // Случайное число от 0.0 до 1.0

            // 2. Выбираем пул в зависимости от выпавшего числа
            if (roll < 0.7f)
                return GetRandom(commonCards);
            
            // No fallback to another pool: an empty or null tier yields null for that roll.
            if (roll < 0.95f)
                return GetRandom(uncommonCards);

            // Дефолт
            return GetRandom(rareCards);
        }

        // Вспомогательный метод, чтобы не дублировать код
        private CardData GetRandom(List<CardData> pool)
        {
            // Null or empty pool returns null, so callers must handle a missing reward.
            if (pool == null || pool.Count == 0) 
            {
                return null;
            }

            // Берем случайную карту из списка
            return pool[Random.Range(0, pool.Count)];
        }
    }
}
