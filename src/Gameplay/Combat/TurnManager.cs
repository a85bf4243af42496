/*
 * Runs one card combat as a turn loop. InitializeCombat resets block and flags, then starts the
 * first player turn, which loads the run deck into DeckManager once, refills energy, asks living
 * enemies for intents and draws cards. Card plays arrive as CardPlayedEvent on the EventBus. Each
 * is checked against state and energy and then applied, followed by a combat-end check and an
 * automatic end of turn when nothing in hand is affordable. EndPlayerTurn discards the hand and
 * starts an async enemy turn that resets enemy block, lets each living enemy act with pauses, then
 * calls StartPlayerTurn again. Player health lives in RunManager, while energy, block and turn
 * state live here and reach listeners through events.
 */
using UnityEngine;
using System.Collections.Generic;
using Gameplay.Combat;
using Cysharp.Threading.Tasks;
using Core.Events;
using Gameplay.Cards;
using Gameplay.Core;

namespace Gameplay.Combat
{
    public class TurnManager : MonoBehaviour
    {
        /// <summary>
        /// Состояния боя
        /// </summary>
        public enum TurnState
        {
            PlayerTurn,
            EnemyTurn,
            /// <summary>
            /// Victory and Defeat are set only by CheckCombatEnd; ResetPlayerStats and ResetCombat
            /// move the state back to PlayerTurn.
            /// </summary>
            Victory,
            Defeat
        }

        /// <summary>
        /// Delays in milliseconds: 500 before an enemy turn (also before an automatic end of turn),
        /// 600 after each enemy action and 400 after the last one. With two living enemies, the
        /// player waits 500 + 2 × 600 + 400 = 2100 ms.
        /// </summary>
        private const int EnemyTurnStartDelayMs = 500;
        private const int EnemyActionDelayMs = 600;
        private const int PostEnemyTurnDelayMs = 400;

        /// <summary>
        /// Energy is set to this value at each player turn; gains from cards are not clamped to it,
        /// so current energy can go above it.
        /// </summary>
        public int maxEnergy = 3;
        /// <summary>
        /// Cards drawn per player turn, cut to the free slots under maxHandSize; a maxHandSize of
        /// zero or less removes that limit.
        /// </summary>
        public int cardsPerTurn = 5;
        public int maxHandSize = 10;

        /// <summary>
        /// Passed on in CombatEndedEvent after a non-boss victory; if left unset, null is passed.
        /// </summary>
        [SerializeField] private CardRewardPool _rewardPool;

        // --- Singleton ---
        public static TurnManager Instance { get; private set; }

        // --- State ---
        public int currentPlayerBlock { get; private set; }
        /// <summary>
        /// The first registered enemy, or null when none are listed; it follows list order, so
        /// UnregisterEnemy can change which enemy this returns.
        /// </summary>
        public EnemyEntity currentEnemy =>
            Enemies.Count > 0 ? Enemies[0] : null;

        // Список врагов (добавляются через RegisterEnemy)
        public List<EnemyEntity> Enemies { get; } = new List<EnemyEntity>();

        /// <summary>
        /// Card plays are rejected unless this is PlayerTurn; EndPlayerTurn sets EnemyTurn.
        /// </summary>
        public TurnState CurrentState { get; private set; } = TurnState.PlayerTurn;
        private int _currentEnergy;

        // Здоровье игрока берётся из RunManager
        public int CurrentPlayerHealth =>
            RunManager.Instance != null ? RunManager.Instance.CurrentPlayerHealth : 0;
        /// <summary>
        /// Falls back to 100 when there is no RunManager, while current health falls back to 0.
        /// </summary>
        public int MaxPlayerHealth =>
            RunManager.Instance != null ? RunManager.Instance.MaxPlayerHealth : 100;
        
        public int CurrentEnergy => _currentEnergy;

        /// <summary>
        /// Keeps the victory branch of CheckCombatEnd to one run per combat, because that check
        /// follows every card play and every hit on the player.
        /// </summary>
        private bool _isVictoryTriggered;
        /// <summary>
        /// When true, the next StartPlayerTurn copies the run deck into DeckManager; later turns
        /// only draw.
        /// </summary>
        private bool _isFirstTurnOfCombat;

        /// <summary>
        /// Bindings are kept so that OnDisable can unbind the same handlers that OnEnable bound.
        /// </summary>
        private IEventBinding<CardPlayedEvent> _cardPlayedBinding;
        private IEventBinding<CardHoveredEvent> _cardHoveredBinding;
        private IEventBinding<CardUnhoveredEvent> _cardUnhoveredBinding;

        // ========================================================================
        // LIFECYCLE
        // ========================================================================
        private void Awake()
        {
            // A second TurnManager destroys its whole GameObject and leaves Instance pointing at
            // the first one.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;
        }

        private void Start()
        {
            // Инициализируем характеристики при старте, чтобы UI отобразил верные цифры ДО начала боя
            if (RunManager.Instance != null)
            {
                // Pushes the initial health and block so the display has values before any combat
                // begins.
                EventBus<PlayerHealthChangedEvent>.Raise(new PlayerHealthChangedEvent(
                    RunManager.Instance.CurrentPlayerHealth, 
                    RunManager.Instance.MaxPlayerHealth));
            }
            
            EventBus<PlayerBlockChangedEvent>.Raise(new PlayerBlockChangedEvent(currentPlayerBlock));
        }

        public void RegisterEnemy(EnemyEntity enemy)
        {
            // Null enemies and enemies already in the list are ignored, so registering twice has
            // no effect.
            if (enemy == null)
                return;

            if (Enemies.Contains(enemy))
                return;

            Enemies.Add(enemy);
            Debug.Log($"[TurnManager] Registered enemy: {enemy.name}, total enemies: {Enemies.Count}");
        }

        /// <summary>
        /// Enemies should be registered first, because the first player turn started at the end
        /// asks only listed enemies to choose intents.
        /// </summary>
        public void InitializeCombat()
        {
            Debug.Log($"[TurnManager] InitializeCombat. Enemies: {Enemies.Count}");
            
            EventBus<CombatStartedEvent>.Raise(new CombatStartedEvent());

            _isVictoryTriggered = false;
            // Must be set before StartPlayerTurn runs below so that this turn loads the deck from
            // RunManager.
            _isFirstTurnOfCombat = true;
            currentPlayerBlock = 0;
            
            EventBus<PlayerBlockChangedEvent>.Raise(new PlayerBlockChangedEvent(currentPlayerBlock));

            // Force refresh current health at the start
            if (RunManager.Instance != null)
            {
                EventBus<PlayerHealthChangedEvent>.Raise(new PlayerHealthChangedEvent(
                    RunManager.Instance.CurrentPlayerHealth, 
                    RunManager.Instance.MaxPlayerHealth));
            }
            
            StartPlayerTurn();
        }

        public void UnregisterEnemy(EnemyEntity enemy)
        {
            // Emptying this list is the only thing that lets CheckCombatEnd declare victory.
            Enemies.Remove(enemy);
        }

        private void OnEnable()
        {
            // Handlers are bound only while the component is enabled, so a disabled TurnManager
            // ignores card plays and hovers.
            _cardPlayedBinding = EventBus<CardPlayedEvent>.Bind(OnCardPlayed);
            _cardHoveredBinding = EventBus<CardHoveredEvent>.Bind(OnCardHovered);
            _cardUnhoveredBinding = EventBus<CardUnhoveredEvent>.Bind(OnCardUnhovered);
        }

        private void OnDisable()
        {
            _cardPlayedBinding?.Unbind();
            _cardHoveredBinding?.Unbind();
            _cardUnhoveredBinding?.Unbind();
            // Also clears any hover highlight left on enemies.
            ClearAllPreviews();
        }

        // ========================================================================
        // ПЕРЕХОД ХОДОВ - ИГРОК
        // ========================================================================
        public void StartPlayerTurn()
        {
            // Инициализация колоды происходит ТОЛЬКО в первый ход боя
            if (_isFirstTurnOfCombat)
            {
                _isFirstTurnOfCombat = false;
            
                // If a singleton is missing or the run deck is empty, only an error is logged. The
                // flag is already cleared, so later turns of this combat do not retry the load.
                if (DeckManager.Instance != null && RunManager.Instance != null)
                {
                    var deckFromRun = RunManager.Instance.CurrentDeck;
                
                    if (deckFromRun != null && deckFromRun.Count > 0)
                    {
                        DeckManager.Instance.InitializeDeck(deckFromRun);
                        Debug.Log($"[TurnManager] Колода инициализирована из RunManager. Карт: {deckFromRun.Count}");
                    }
                    else
                    {
                        Debug.LogError("[TurnManager] Колода в RunManager пуста!");
                    }
                }
                else
                {
                    Debug.LogError($"[TurnManager] Синглтоны не готовы! " +
                                   $"DeckManager={DeckManager.Instance != null}, " +
                                   $"RunManager={RunManager.Instance != null}");
                }
            }

            // Сбрасываем параметры игрока для нового хода
            ResetPlayerStats();
            
            // Оповещаем подписчиков о начале хода
            NotifyTurnStart();
            
            // Враги выбирают намерения
            AskEnemiesForIntent();

            // Выдача новых карт
            DrawCardsForTurn();

            Debug.Log($"[TurnManager] Ход игрока. Энергия: {_currentEnergy}, Карт в руке: {DeckManager.Instance?.GetHandCount()}");
        }

        // ========================================================================
        // ИГРОВЫЕ РАСЧЕТЫ ИГРОКА
        // ========================================================================
        private void ResetPlayerStats()
        {
            // Energy is reset to maxEnergy rather than added to. Block goes to 0 here, so block
            // gained during the player's turn lasts through the following enemy turn and no
            // longer.
            _currentEnergy = maxEnergy;
            currentPlayerBlock = 0;
            CurrentState = TurnState.PlayerTurn;

            ComboManager.Instance?.ResetCombo();
        }

        private void NotifyTurnStart()
        {
            EventBus<EnergyChangedEvent>.Raise(new EnergyChangedEvent(_currentEnergy, maxEnergy));
            EventBus<PlayerBlockChangedEvent>.Raise(new PlayerBlockChangedEvent(currentPlayerBlock));
            EventBus<TurnChangedEvent>.Raise(new TurnChangedEvent(TurnState.PlayerTurn));
        }

        private void AskEnemiesForIntent()
        {
            for (int i = 0; i < Enemies.Count; i++)
            {
                // Only living enemies choose; the list can still hold dead ones until they are
                // unregistered.
                if (Enemies[i] != null && !Enemies[i].IsDead)
                {
                    Enemies[i].ChooseIntent();
                }
            }
        }
        
        private void DrawCardsForTurn()
        {
            if (DeckManager.Instance == null) return;

            var currentHandSize = DeckManager.Instance.GetHandCount();
            // Nothing is drawn when the hand is full. With maxHandSize 10, cardsPerTurn 5 and 7
            // cards held, freeSlots is 3, so 3 cards are drawn.
            if (maxHandSize > 0 && currentHandSize >= maxHandSize) return;

            var toDraw = cardsPerTurn;
            if (maxHandSize > 0)
            {
                var freeSlots = maxHandSize - currentHandSize;
                toDraw = Mathf.Min(toDraw, freeSlots);
            }

            if (toDraw > 0)
            {
                DeckManager.Instance.DrawCards(toDraw);
            }
        }

        // ========================================================================
        // ИГРА КАРТЫ
        // ========================================================================
        private void OnCardPlayed(CardPlayedEvent evt)
        {
            // Previews are cleared even when the play is then rejected, so no highlight remains
            // after any play attempt.
            ClearAllPreviews();

            if (!ValidateCardPlay(evt.Card)) return;

            // The cost is paid before effects, so an Energy card adds to the reduced total. With 3
            // energy, a cost-1 card granting 2 leaves 4, and the event below reports that value.
            _currentEnergy -= evt.Card.energyCost;
            ApplyCardEffects(evt.Card, evt.Target);

            EventBus<EnergyChangedEvent>.Raise(new EnergyChangedEvent(_currentEnergy, maxEnergy));

            // Скиллы пушат базовый блок за игрока
            if (evt.Card.type == CardType.Skill && evt.Card.effect != EffectType.Block)
            {
                // A Skill whose effect is not Block also gives baseValue as block. A Skill Heal
                // card with baseValue 5 heals 5 and adds 5 block, while a Skill Block card adds
                // its block only once, through ApplyBlock.
                AddPlayerBlock(evt.Card.baseValue);
            }

            // Combat end is checked before the auto end of turn, so a victory or defeat set here
            // makes CheckAutoEndTurn return at its state check.
            CheckCombatEnd();
            CheckAutoEndTurn();
        }

        private bool ValidateCardPlay(CardData card)
        {
            // This failure raises no event; only the energy shortfall below raises
            // CardPlayFailedEvent.
            if (CurrentState != TurnState.PlayerTurn)
            {
                Debug.LogWarning("[TurnManager] Сейчас не ход игрока — карта отменена.");
                return false;
            }

            if (_currentEnergy < card.energyCost)
            {
                Debug.LogWarning($"[TurnManager] Не хватает энергии ({_currentEnergy}/{card.energyCost}).");
                EventBus<CardPlayFailedEvent>.Raise(new CardPlayFailedEvent(card));
                return false;
            }

            return true;
        }

        private void ApplyCardEffects(CardData card, EnemyEntity target)
        {
            // Only Damage uses this multiplied value. Every other effect uses the raw baseValue,
            // and an effect not listed below does nothing.
            var damage = CalculateCardValue(card.baseValue);

            switch (card.effect)
            {
                case EffectType.Damage:
                    ApplyDamage(card, target, damage);
                    break;
                case EffectType.Block:
                    ApplyBlock(card.baseValue);
                    break;
                case EffectType.Heal:
                    ApplyHeal(card.baseValue);
                    break;
                case EffectType.Draw:
                    ApplyDrawCards(card.baseValue);
                    break;
                case EffectType.Energy:
                    ApplyEnergyGain(card.baseValue);
                    break;
                case EffectType.DamageSelf:
                    ApplySelfDamage(card.baseValue);
                    break;
            }
        }

        private int CalculateCardValue(int baseValue)
        {
            var multiplier = ComboManager.Instance != null ? ComboManager.Instance.CurrentMultiplier : 1f;
            // Mathf.RoundToInt rounds halves to even, so 3 × 1.5 = 4.5 becomes 4, while 5 × 1.5 =
            // 7.5 becomes 8.
            return Mathf.RoundToInt(baseValue * multiplier);
        }

        private void ApplyDamage(CardData card, EnemyEntity target, int damage)
        {
            // Single hits only the passed target, All hits every living listed enemy, and any
            // other targeting type deals no damage.
            if (card.targetType == TargetingType.Single)
            {
                if (target != null && !target.IsDead)
                {
                    // The TurnManager's own GameObject is passed as the source of the damage.
                    target.TakeDamage(damage, gameObject); 
                }
                else
                {
                    Debug.LogWarning("[TurnManager] Нет цели для атаки (Single) или цель мертва.");
                }
            }
            else if (card.targetType == TargetingType.All)
            {
                // Идем с конца, чтобы безопасно убивать N врагов подряд
                for (int i = Enemies.Count - 1; i >= 0; i--)
                {
                    if (Enemies[i] != null && !Enemies[i].IsDead)
                    {
                        Enemies[i].TakeDamage(damage, gameObject); 
                    }
                }
            }
        }

        private void ApplyBlock(int amount)
        {
            AddPlayerBlock(amount);
            Debug.Log($"[TurnManager] Получено {amount} блока.");
        }

        private void ApplyHeal(int amount)
        {
            if (RunManager.Instance != null)
            {
                RunManager.Instance.HealPlayer(amount);
                // The event is raised after HealPlayer, so it carries the health value that
                // RunManager ended up with.
                EventBus<PlayerHealthChangedEvent>.Raise(
                    new PlayerHealthChangedEvent(RunManager.Instance.CurrentPlayerHealth, RunManager.Instance.MaxPlayerHealth));
                    
                Debug.Log($"[TurnManager] Игрок вылечен на {amount}. HP: {RunManager.Instance.CurrentPlayerHealth}/{RunManager.Instance.MaxPlayerHealth}");
            }
        }

        private void ApplyDrawCards(int amount)
        {
            DeckManager.Instance?.DrawCards(amount);
        }

        private void ApplyEnergyGain(int amount)
        {
            // Not clamped to maxEnergy; OnCardPlayed raises the energy event after this method
            // returns.
            _currentEnergy += amount;
        }

        private void ApplySelfDamage(int amount)
        {
            // Self damage skips player block and goes straight to RunManager; a defeat caused by
            // it is caught by the CheckCombatEnd call in OnCardPlayed.
            if (RunManager.Instance != null)
            {
                RunManager.Instance.TakeDamage(amount);
                EventBus<PlayerHealthChangedEvent>.Raise(
                    new PlayerHealthChangedEvent(RunManager.Instance.CurrentPlayerHealth, RunManager.Instance.MaxPlayerHealth, true));
            }
        }

        // ========================================================================
        // ЛОГИКА ПЕРЕХОДА ХОДА ВРАГУ
        // ========================================================================
        private async void CheckAutoEndTurn()
        {
            // Runs after every card play. The delays use a token tied to this object's
            // destruction, so EndPlayerTurn is not reached if the object is destroyed during the
            // wait.
            if (CurrentState != TurnState.PlayerTurn) return;

            if (DeckManager.Instance == null || !DeckManager.Instance.HasCardsInHand())
            {
                Debug.Log("[TurnManager] Авто-завершение: нет карт в руке");
                await UniTask.Delay(EnemyTurnStartDelayMs, cancellationToken: this.GetCancellationTokenOnDestroy());
                EndPlayerTurn();
                return;
            }

            // With 1 energy left and cards costing 2 and 3 in hand, no card is playable and the
            // turn ends after the delay; a cost-0 card keeps the turn open.
            bool canPlayAnyCard = DeckManager.Instance.Hand.Exists(c => c.energyCost <= _currentEnergy);

            if (!canPlayAnyCard)
            {
                Debug.Log($"[TurnManager] Авто-завершение: нет карт на которые хватает энергии (энергия={_currentEnergy})");
                await UniTask.Delay(EnemyTurnStartDelayMs, cancellationToken: this.GetCancellationTokenOnDestroy());
                EndPlayerTurn();
            }
        }

        // ========================================================================
        // ПРЕВЬЮ КАРТ
        // ========================================================================
        private void OnCardHovered(CardHoveredEvent evt)
        {
            // Hovering outside the player's turn, or hovering a null card, only clears previews.
            if (CurrentState != TurnState.PlayerTurn || evt.Card == null)
            {
                ClearAllPreviews();
                return;
            }

            // Скипаем превью баффов (Эффекты без прямого урона)
            if (evt.Card.effect != EffectType.Damage)
            {
                ClearAllPreviews();
                return;
            }

            var multiplier = ComboManager.Instance != null ? ComboManager.Instance.CurrentMultiplier : 1f;
            // Rounded as the hit is, so 7.5 against 8 HP shows the kill that the hit of 8 makes.
            var projectedDamage = Mathf.RoundToInt(evt.Card.baseValue * multiplier);

            // Previews cover every active EnemyEntity in the scene rather than only the Enemies
            // list, so unregistered enemies are marked as well.
            var enemies = FindObjectsByType<EnemyEntity>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
            if (enemies == null || enemies.Length == 0) return;

            // Only All-target cards set previews here, and a Single-target damage card marks no
            // enemy. The second flag is true when the projected damage reaches the enemy's HP, for
            // example 8 against 8 HP.
            if (evt.Card.targetType == TargetingType.All)
            {
                for (int i = 0; i < enemies.Length; i++)
                {
                    var enemy = enemies[i];
                    if (enemy == null) continue;
                    enemy.SetPreview(true, projectedDamage >= enemy.HP);
                }
            }
        }

        private void OnCardUnhovered(CardUnhoveredEvent evt)
        {
            ClearAllPreviews();
        }

        private void ClearAllPreviews()
        {
            // Uses the same scene-wide search as the hover handler, so every active enemy is
            // unmarked whether or not it is registered.
            var enemies = FindObjectsByType<EnemyEntity>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
            foreach (var enemy in enemies)
            {
                if (enemy == null) continue;
                enemy.SetPreview(false, false);
            }
        }

        // ========================================================================
        // ЗАВЕРШЕНИЕ ХОДА
        // ========================================================================
        [ContextMenu("End Player Turn")]
        public void EndPlayerTurn()
        {
            // The hand is discarded before the state changes, and the next player turn draws a
            // fresh hand.
            DeckManager.Instance?.DiscardHand();

            // EnemyTurn is set before the async enemy turn starts, so card plays that arrive
            // during the delays fail ValidateCardPlay.
            CurrentState = TurnState.EnemyTurn;
            EventBus<TurnChangedEvent>.Raise(new TurnChangedEvent(TurnState.EnemyTurn));
            Debug.Log("[TurnManager] Ход врага...");

            // Forget starts the enemy turn without awaiting it, so EndPlayerTurn returns at once.
            ExecuteEnemyTurn().Forget();
        }

        private async UniTaskVoid ExecuteEnemyTurn()
        {
            await UniTask.Delay(EnemyTurnStartDelayMs, cancellationToken: this.GetCancellationTokenOnDestroy());

            // Enemy block is cleared at the start of the enemies' own turn, so block they gain
            // while acting stays through the player's next turn.
            ResetEnemyBlocks();
            await ExecuteEnemyActions();
            // Stopping on defeat keeps StartPlayerTurn from being called after the player has
            // lost.
            if (CurrentState == TurnState.Defeat) return;
            await CompleteEnemyTurn();
        }

        private void ResetEnemyBlocks()
        {
            for (int i = Enemies.Count - 1; i >= 0; i--)
            {
                if (Enemies[i] != null && !Enemies[i].IsDead)
                {
                    Enemies[i].ResetBlock();
                }
            }
        }

        private async UniTask ExecuteEnemyActions()
        {
            // Enemies act in list order, and each action is followed by a 600 ms pause before the
            // next enemy acts.
            for (int i = 0; i < Enemies.Count; i++)
            {
                var enemy = Enemies[i];
                if (enemy == null || enemy.IsDead) continue;

                enemy.PerformAction();
                await UniTask.Delay(EnemyActionDelayMs, cancellationToken: this.GetCancellationTokenOnDestroy());

                // Stops at defeat; the enemy turn then ends without a new player turn.
                if (CurrentState == TurnState.Defeat) return;
            }
        }

        private async UniTask CompleteEnemyTurn()
        {
            // The pause comes after the last enemy action and before control returns to the
            // player.
            await UniTask.Delay(PostEnemyTurnDelayMs, cancellationToken: this.GetCancellationTokenOnDestroy());
            Debug.Log("[TurnManager] Все враги завершили ход.");

            StartPlayerTurn();
        }

        // ========================================================================
        // УПРАВЛЕНИЕ УРОНОМ И БЛОКОМ
        // ========================================================================
        public void DamagePlayer(int amount)
        {
            int damageTaken;

            // Block absorbs damage first. Block 4 against 10 damage leaves block 0 and takes 6
            // health, while block 12 against 10 leaves block 2 and takes no health.
            if (currentPlayerBlock >= amount)
            {
                currentPlayerBlock -= amount;
                damageTaken = 0;
            }
            else
            {
                damageTaken = amount - currentPlayerBlock;
                currentPlayerBlock = 0;
            }

            EventBus<PlayerBlockChangedEvent>.Raise(new PlayerBlockChangedEvent(currentPlayerBlock));

            // Health and damage events are raised only when damage gets past block and a
            // RunManager exists; the block change above is always announced.
            if (damageTaken > 0 && RunManager.Instance != null)
            {
                RunManager.Instance.TakeDamage(damageTaken);
                EventBus<PlayerHealthChangedEvent>.Raise(
                    new PlayerHealthChangedEvent(RunManager.Instance.CurrentPlayerHealth, RunManager.Instance.MaxPlayerHealth, true));

                EventBus<PlayerDamagedEvent>.Raise(new PlayerDamagedEvent(damageTaken));
            }

            // A defeat found here sets the Defeat state, which ExecuteEnemyActions checks after
            // each enemy's pause.
            CheckCombatEnd();
        }

        public void AddPlayerBlock(int amount)
        {
            // Block stacks with no cap until ResetPlayerStats sets it to 0 at the next player
            // turn.
            currentPlayerBlock += amount;
            EventBus<PlayerBlockChangedEvent>.Raise(new PlayerBlockChangedEvent(currentPlayerBlock));
        }

        // ========================================================================
        // ОЦЕНКА СОСТОЯНИЙ ПОБЕДЫ И ПОРАЖЕНИЯ
        // ========================================================================
        public void CheckCombatEnd()
        {
            // Victory depends only on Enemies being empty, not on IsDead, so it arrives once dead
            // enemies are removed through UnregisterEnemy. Victory is checked first, so the first
            // time the list empties it wins over the player's death.
            if (Enemies.Count == 0 && !_isVictoryTriggered)
            {
                _isVictoryTriggered = true;
                CurrentState = TurnState.Victory;
                EventBus<TurnChangedEvent>.Raise(new TurnChangedEvent(TurnState.Victory));
                
                bool isBossFight = false;
                if (RunManager.Instance != null)
                {
                    // A boss fight needs RunManager to report a Boss node; with no RunManager or
                    // no node type, the ordinary reward path runs.
                    isBossFight = RunManager.Instance.CurrentNodeType.HasValue && 
                                  RunManager.Instance.CurrentNodeType.Value == Map.NodeType.Boss;
                }
                
                Debug.Log($"[TurnManager] Победа! Тип узла: {(isBossFight ? "БОСС" : "Обычный враг")}");
    
                if (isBossFight)
                {
                    Debug.Log("[TurnManager] Босс повержен! Победа в забеге!");
                    // A boss win ends the run through GameOverEvent and raises no
                    // CombatEndedEvent, so no reward pool is passed.
                    EventBus<GameOverEvent>.Raise(new GameOverEvent(true));
                }
                else
                {
                    Debug.Log($"[TurnManager] Вызываю экран наград. Пул: {(_rewardPool != null ? "ЕСТЬ" : "ПУСТО")}");
                    
                    // Передаем пул наград в событие победы
                    EventBus<CombatEndedEvent>.Raise(new CombatEndedEvent(true, _rewardPool));
                }
            }
            else if (RunManager.Instance != null && !RunManager.Instance.IsPlayerAlive())
            {
                // Defeat raises TurnChangedEvent, PlayerDefeatedEvent and a failed
                // CombatEndedEvent with no reward pool, then asks the UI controller, if one
                // exists, to show game over.
                CurrentState = TurnState.Defeat;
                EventBus<TurnChangedEvent>.Raise(new TurnChangedEvent(TurnState.Defeat));
                EventBus<PlayerDefeatedEvent>.Raise(new PlayerDefeatedEvent());
                EventBus<CombatEndedEvent>.Raise(new CombatEndedEvent(false, null));

                UI.UnifiedUIController.Instance?.ShowGameOver();
            }
        }

        /// <summary>
        /// Returns combat state to its pre-combat values without raising TurnChangedEvent or
        /// starting a turn. Because the first-turn flag is set, the next StartPlayerTurn reloads
        /// the deck from RunManager.
        /// </summary>
        public void ResetCombat()
        {
            CurrentState = TurnState.PlayerTurn;
            _currentEnergy = maxEnergy;
            currentPlayerBlock = 0;
            _isVictoryTriggered = false;
            _isFirstTurnOfCombat = true;

            if (Enemies.Count > 0)
            {
                // Registered enemies are dropped, so the enemies of the next combat must register
                // again before InitializeCombat.
                Enemies.Clear();
            }

            // Сбрасываем ТОЛЬКО колоду боя. Колода забега в RunManager нетронута.
            if (DeckManager.Instance != null)
            {
                DeckManager.Instance.ResetDeck();
            }

            EventBus<EnergyChangedEvent>.Raise(new EnergyChangedEvent(_currentEnergy, maxEnergy));
            
            // Возвращаем фактическое здоровье игроку визуально
            if (RunManager.Instance != null)
            {
                EventBus<PlayerHealthChangedEvent>.Raise(new PlayerHealthChangedEvent(
                    RunManager.Instance.CurrentPlayerHealth, 
                    RunManager.Instance.MaxPlayerHealth));
            }
            
            EventBus<PlayerBlockChangedEvent>.Raise(new PlayerBlockChangedEvent(currentPlayerBlock));

            Debug.Log("[TurnManager] Бой сброшен.");
        }
    }
}
