using System;
using UnityEngine;

namespace Gameplay.Cards
{
    public enum CardType { Attack, Skill, Power }
    public enum CardRarity { Common, Uncommon, Rare }
    
    /// <summary>
    /// Serialized data stores these by position, so append new kinds rather than reorder.
    /// </summary>
    public enum EffectType 
    { 
        Damage,    // Target TAKES damage
        Block,     // Target gains Block
        Draw,      // Target draws cards
        Energy,    // Target gains Energy
        DamageSelf, // User takes damage (Blood Potion)
        Heal // Heal target
    }

    /// <summary>
    /// Single needs a chosen enemy; All ignores it.
    /// </summary>
    public enum TargetingType
    {
        Single, // Use enemy Id's
        All // Apply to all
    }
}
