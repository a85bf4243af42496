/*
 * Lists the stats a trait can change and pairs one stat with a float value in a struct;
 * Serializable lets Unity save it and show it in the inspector.
 */
using System;

namespace Gameplay.Genome
{
    public enum StatModifierType
    {
        MaxHealth,
        StartingEnergy,
        CardDraw,
        DamageMultiplier,
        IncomingDamage
    }

    [Serializable]
    public struct TraitModifier
    {
        public StatModifierType Stat;
        public float Value;
    }
}
