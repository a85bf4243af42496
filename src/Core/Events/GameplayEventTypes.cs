using Core.Data;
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
}
