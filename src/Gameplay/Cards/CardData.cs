/*
 * A card asset made from the Unity asset menu, holding text keys, cost, base value and art, with
 * enums choosing its type, effect, targeting and rarity.
 */
using UnityEngine;

namespace Gameplay.Cards
{
    [CreateAssetMenu(fileName = "NewCard", menuName = "Cursed/CardData")]
    public class CardData : ScriptableObject
    {
        public string id;
        public string cardNameKey;
        public string descriptionKey;
        [TextArea(2, 4)]
        public string descriptionText;
        public int energyCost;
        public int baseValue;
        public Sprite cardArt;
        public CardType type;
        public EffectType effect;
        public TargetingType targetType;
        public CardRarity rarity;
    }
}
