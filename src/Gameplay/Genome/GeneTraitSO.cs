using UnityEngine;

namespace Gameplay.Genome
{
    /// <summary>
    /// A trait the hero can draft into its genome. A chosen trait is saved by its Id.
    /// </summary>
    [CreateAssetMenu(fileName = "NewTrait", menuName = "Cursed/Gene Trait")]
    public class GeneTraitSO : ScriptableObject
    {
        public string Id;
        public string DisplayNameKey;
        public string DescriptionKey;
        public Sprite TraitIcon;
    }
}
