using Core.Data;
using Core.Localization;
using Gameplay.Cards;
using Gameplay.Combat;
using Gameplay.Genome;
using System.Collections.Generic;

namespace Core.Events
{
    /// <summary>Fired when a player starts a new evolution cycle and their genome is loaded.</summary>
    public readonly struct OnGenomeLoadedEvent
    {
        /// <summary>
        /// The genome is passed by reference, so handlers see the same object the sender holds and
        /// later changes to it.
        /// </summary>
        public readonly HeroGenomeData GenomeData;
        public OnGenomeLoadedEvent(HeroGenomeData data) => GenomeData = data;
    }

    /// <summary>Fired when the daily evolution generation ends and the final genome is saved.</summary>
    public readonly struct OnGenerationCompleteEvent
    {
        /// <summary>
        /// Carries the genome as it stands when the generation ends; the struct is readonly but the
        /// data it points to is not.
        /// </summary>
        public readonly HeroGenomeData GenomeData;
        public OnGenerationCompleteEvent(HeroGenomeData data) => GenomeData = data;
    }

    /// <summary>Fired when we successfully generate new trait choices for the player from the evolution screen.</summary>
    public readonly struct TraitDraftGeneratedEvent
    {
        /// <summary>
        /// The list is shared with the sender, not copied; a handler that edits it changes the
        /// draft everyone else sees.
        /// </summary>
        public readonly List<GeneTraitSO> DraftedTraits;
        public TraitDraftGeneratedEvent(List<GeneTraitSO> draftedTraits) => DraftedTraits = draftedTraits;
    }

    /// <summary>Fired when the player's energy pool changes (spend or generate).</summary>
    public readonly struct EnergyChangedEvent
    {
        /// <summary>
        /// Current is not clamped against Max here; senders decide whether the pool may exceed its
        /// cap.
        /// </summary>
        public readonly int Current;
        public readonly int Max;
        public EnergyChangedEvent(int current, int max) { Current = current; Max = max; }
    }

    /// <summary>Fired when the player's Block changes.</summary>
    public readonly struct PlayerBlockChangedEvent
    {
        /// <summary>
        /// Carries the new total Block after the change, not the amount gained or lost.
        /// </summary>
        public readonly int CurrentBlock;
        public PlayerBlockChangedEvent(int block) => CurrentBlock = block;
    }

    /// <summary>Fired when an enemy's Block changes. EnemyId is 0-indexed within the encounter.</summary>
    public readonly struct EnemyBlockChangedEvent
    {
        /// <summary>
        /// EnemyId is a position within the encounter, so it is only meaningful while that
        /// encounter's enemy order holds.
        /// </summary>
        public readonly int EnemyId;
        /// <summary>
        /// Enemy Block is a float while player Block is an int, so handlers must not assume the two
        /// match in type.
        /// </summary>
        public readonly float CurrentBlock;
        public EnemyBlockChangedEvent(int id, float block) { EnemyId = id; CurrentBlock = block; }
    }

    /// <summary>Fired when the turn state switches between Player and Enemy.</summary>
    public readonly struct TurnChangedEvent
    {
        public readonly TurnManager.TurnState State;
        public TurnChangedEvent(TurnManager.TurnState state) => State = state;
    }

    /// <summary>Fired when a player has damage applied to their base HP (not absorbed by block).</summary>
    public readonly struct PlayerDamagedEvent
    {
        /// <summary>
        /// Only the part that reaches base HP is reported; damage fully absorbed by Block produces
        /// no amount here.
        /// </summary>
        public readonly int Amount;
        public PlayerDamagedEvent(int amount) => Amount = amount;
    }

    /// <summary>Fired when a stage of the run starts.</summary>
    public readonly struct StageStartedEvent
    {
        public readonly int Stage;
        public readonly string Name;
        public StageStartedEvent(int stage, string name) { Stage = stage; Name = name; }
    }

    /// <summary>Fired with the stage number for listeners that predate StageStartedEvent.</summary>
    public readonly struct LevelStartedEvent
    {
        public readonly int LevelNumber;
        public LevelStartedEvent(int level) => LevelNumber = level;
    }

    /// <summary>Fired when the run ends in victory or defeat.</summary>
    public readonly struct GameOverEvent
    {
        public readonly bool IsVictory;
        public GameOverEvent(bool victory) => IsVictory = victory;
    }

    /// <summary>Fired when the player plays a card; Target is null for cards that need none.</summary>
    public readonly struct CardPlayedEvent
    {
        public readonly CardData Card;
        public readonly EnemyEntity Target;
        public CardPlayedEvent(CardData card, EnemyEntity target) { Card = card; Target = target; }
    }

    /// <summary>Fired when the pointer enters a card in the hand.</summary>
    public readonly struct CardHoveredEvent
    {
        public readonly CardData Card;
        public CardHoveredEvent(CardData card) => Card = card;
    }

    /// <summary>Fired when the pointer leaves a hovered card, or a hovered card is destroyed.</summary>
    public readonly struct CardUnhoveredEvent
    {
    }

    /// <summary>Fired when a played card is rejected (not enough energy).</summary>
    public readonly struct CardPlayFailedEvent
    {
        public readonly CardData Card;
        public CardPlayFailedEvent(CardData card) => Card = card;
    }

    /// <summary>Fired when a card moves from the draw pile into the hand.</summary>
    public readonly struct CardDrawnEvent
    {
        public readonly CardData Card;
        public CardDrawnEvent(CardData card) => Card = card;
    }

    /// <summary>Fired when the whole hand goes to the discard pile.</summary>
    public readonly struct HandDiscardedEvent
    {
    }

    /// <summary>Fired when a hovered card previews its hit on a target.</summary>
    public readonly struct CardTargetPreviewEvent
    {
        public readonly CardData Card;
        public readonly EnemyEntity Target;
        public readonly bool WillKill;
        public CardTargetPreviewEvent(CardData card, EnemyEntity target, bool willKill) { Card = card; Target = target; WillKill = willKill; }
    }

    /// <summary>Fired when the player's HP changes; IsDamage marks a loss from a hit.</summary>
    public readonly struct PlayerHealthChangedEvent
    {
        public readonly int Current;
        public readonly int Max;
        public readonly bool IsDamage;
        public PlayerHealthChangedEvent(int current, int max, bool isDamage = false) { Current = current; Max = max; IsDamage = isDamage; }
    }

    /// <summary>Fired when a fight starts.</summary>
    public readonly struct CombatStartedEvent
    {
    }

    /// <summary>Fired when a fight ends; a won normal fight carries its reward pool, a lost one null.</summary>
    public readonly struct CombatEndedEvent
    {
        public readonly bool IsVictory;
        public readonly CardRewardPool RewardPool;
        public CombatEndedEvent(bool victory, CardRewardPool rewardPool) { IsVictory = victory; RewardPool = rewardPool; }
    }

    /// <summary>Fired when the player's HP reaches 0 in a fight.</summary>
    public readonly struct PlayerDefeatedEvent
    {
    }

    /// <summary>Fired on every combo step or reset.</summary>
    public readonly struct ComboChangedEvent
    {
        public readonly int ComboLevel;
        public ComboChangedEvent(int comboLevel) => ComboLevel = comboLevel;
    }

    /// <summary>Fired when the game's language is switched.</summary>
    public readonly struct LanguageChangedEvent
    {
        public readonly Language Language;
        public LanguageChangedEvent(Language language) => Language = language;
    }

    /// <summary>Asks the camera to shake.</summary>
    public readonly struct CameraShakeEvent
    {
        public readonly float Intensity;
        public readonly float Duration;
        public CameraShakeEvent(float intensity, float duration) { Intensity = intensity; Duration = duration; }
    }
}
