/*
 * Keeps one run state that survives scene loads: the player's HP, the deck list, act and node
 * counters, the generated map and the type of the node being visited. Other code reaches it
 * through the static Instance set in Awake, so anything reading Instance before Awake has run sees
 * null. StartNewRun fills the deck and builds the map; until it is called the deck is empty, HP is
 * 100/100 and the map is null. Combat and reward code then changes state through TakeDamage, Heal
 * and the deck methods, while map flow calls SetCurrentNodeType, CompleteNode and NextAct.
 */
using System.Collections.Generic;
using UnityEngine;
using Gameplay.Cards;
using Map;

namespace Gameplay.Core
{
    /// <summary>
    /// Менеджер текущего забега.
    /// Хранит состояние игрока, колоду, прогресс по акту.
    /// </summary>
    public class RunManager : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake and cleared in OnDestroy only while it still points to this object, so
        /// a destroyed duplicate cannot null out the live instance.
        /// </summary>
        public static RunManager Instance { get; private set; }

        // ── Параметры забега ───────────────────────────────────────────────────

        [Header("Deck")]
        [SerializeField] private List<CardData> _startingDeck;

        [Header("Map")]
        [SerializeField] private MapConfig _mapConfig;

        // Текущая колода в забеге
        public List<CardData> CurrentDeck { get; private set; } = new();

        // Характеристики игрока
        [field: Header("Player Stats")]
        public int MaxHP { get; private set; } = 100;
        public int CurrentHP { get; private set; } = 100;
        
        /// <summary>
        /// Read-only aliases that return exactly the same values as CurrentHP and MaxHP.
        /// </summary>
        public int CurrentPlayerHealth => CurrentHP;
        public int MaxPlayerHealth => MaxHP;

        // Текущий акт
        [field: Header("Progress")]
        public int CurrentAct { get; private set; } = 1;

        // Сколько узлов карты пройдено
        public int NodesCleared { get; private set; } = 0;

        // Текущая карта (генерируется из MapConfig)
        public Map.Map CurrentMap { get; private set; }

        // ── Lifecycle ──────────────────────────────────────────────────────────

        private void Awake()
        {
            // Настоящий Singleton: переживает смену сцен
            if (Instance != null && Instance != this)
            {
                // A second RunManager, such as one placed in a scene loaded later, destroys its
                // whole GameObject and returns before touching Instance, so the first instance and
                // its run state are kept.
                Destroy(gameObject);
                return;
            }

            Instance = this;
            DontDestroyOnLoad(gameObject);
        }

        private void Start()
        {
            Debug.Log("[RunManager] Инициализация...");
        }

        // ── Методы ─────────────────────────────────────────────────────────────

        /// <summary>Создаёт новый забег с начальной колодой.</summary>
        public void StartNewRun()
        {
            StartNewRun(null);
        }

        /// <summary>Создаёт новый забег с кастомным списком карт.</summary>
        public void StartNewRun(List<CardData> deck)
        {
            CurrentHP = MaxHP;
            CurrentDeck.Clear();

            // An explicit deck is used only if it is non-null and non-empty, so passing an empty
            // list falls back to _startingDeck. AddRange copies the card references into
            // CurrentDeck, so later changes to the passed list do not alter the run deck.
            var sourceDeck = deck != null && deck.Count > 0 ? deck : _startingDeck;

            if (sourceDeck != null && sourceDeck.Count > 0)
            {
                CurrentDeck.AddRange(sourceDeck);
                Debug.Log($"[RunManager] Новый забег начат. HP: {CurrentHP}/{MaxHP}, Карт в колоде: {CurrentDeck.Count}");
            }
            else
            {
                Debug.LogWarning("[RunManager] Стартовая колода пуста! Забег начат без карт.");
            }

            CurrentAct = 1;
            NodesCleared = 0;

            // Создаём карту через MapGenerator
            if (_mapConfig != null)
            {
                CurrentMap = Map.MapGenerator.GetMap(_mapConfig);
                Debug.Log($"[RunManager] Карта сгенерирована. Узлов: {CurrentMap.nodes.Count}");
            }
            else
            {
                CurrentMap = null;
                Debug.LogWarning("[RunManager] MapConfig не назначен! Карта не сгенерирована.");
            }

            // Cleared so that a node from the previous run is not reported as current.
            CurrentNodeType = null;
        }

        /// <summary>Текущий тип узла карты.</summary>
        public NodeType? CurrentNodeType { get; private set; }

        public void SetCurrentMap(Map.Map map)
        {
            CurrentMap = map;
        }

        public void SetCurrentNodeType(NodeType type)
        {
            CurrentNodeType = type;
            Debug.Log($"[RunManager] Текущий узел: {type}");
        }

        public void ClearCurrentNodeType()
        {
            CurrentNodeType = null;
        }

        /// <summary>Добавляет карту в колоду на время забега.</summary>
        public void AddCardToDeck(CardData card)
        {
            if (card == null)
            {
                Debug.LogWarning("[RunManager] Попытка добавить null карту в колоду!");
                return;
            }
            
            CurrentDeck.Add(card);
            Debug.Log($"[RunManager] Карта {card.cardNameKey} добавлена в колоду. Всего карт: {CurrentDeck.Count}");
        }

        /// <summary>Удаляет карту из колоды.</summary>
        public void RemoveCardFromDeck(CardData card)
        {
            // List.Remove deletes only the first matching reference, so if the deck holds two
            // copies of a card, one stays. A card that is not in the deck is ignored without a
            // log.
            if (CurrentDeck.Remove(card))
            {
                Debug.Log($"[RunManager] Карта {card.cardNameKey} удалена из колоды. Всего карт: {CurrentDeck.Count}");
            }
        }

        /// <summary>Публичный метод для лечения игрока.</summary>
        public void Heal(int amount)
        {
            // Clamps healing so HP never goes above MaxHP: at 90/100, a heal of 25 adds only 10
            // and logs 10.
            int actualHeal = Mathf.Min(amount, MaxHP - CurrentHP);
            CurrentHP += actualHeal;
            Debug.Log($"[RunManager] Игрок исцелён на {actualHeal}. HP: {CurrentHP}/{MaxHP}");
        }

        /// <summary>Лечит игрока на заданное количество HP (псевдоним для Heal).</summary>
        public void HealPlayer(int amount)
        {
            Heal(amount);
        }

        /// <summary>Наносит урон игроку.</summary>
        public void TakeDamage(int amount)
        {
            // HP is floored at 0: 5 HP minus 12 damage gives 0, while the log still reports 12.
            // Every call made while HP is already 0 runs OnPlayerDeath again.
            CurrentHP -= amount;
            CurrentHP = Mathf.Max(CurrentHP, 0);
            Debug.Log($"[RunManager] Игрок получил {amount} урона. HP: {CurrentHP}/{MaxHP}");
            
            if (CurrentHP <= 0)
            {
                OnPlayerDeath();
            }
        }

        /// <summary>Завершает текущий узел карты.</summary>
        public void CompleteNode()
        {
            // Plain counters; neither this method nor NextAct checks limits or touches the map.
            NodesCleared++;
            Debug.Log($"[RunManager] Узел завершён. Всего пройдено: {NodesCleared}");
        }

        /// <summary>Переход к следующему акту.</summary>
        public void NextAct()
        {
            CurrentAct++;
            Debug.Log($"[RunManager] Переход к Акту {CurrentAct}");
        }

        /// <summary>Проверяет, жив ли игрок.</summary>
        public bool IsPlayerAlive() => CurrentHP > 0;

        /// <summary>Сброс забега.</summary>
        public void ResetRun()
        {
            // Unlike StartNewRun, this leaves HP and the act at 0, so IsPlayerAlive returns false
            // until StartNewRun is called again.
            CurrentDeck.Clear();
            CurrentHP = 0;
            CurrentAct = 0;
            NodesCleared = 0;
            CurrentMap = null;
            CurrentNodeType = null;
        }

        private void OnPlayerDeath()
        {
            // Only logs; it does not reset or end the run state.
            Debug.Log("[RunManager] Игрок погиб! Завершение забега...");
        }

        private void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
        }
    }
}
