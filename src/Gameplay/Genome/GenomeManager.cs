// The trait pool is the serialized _traitPool field, filled by the scene (the example loads the
// traits from src/Data/Traits.json).
using System.Collections.Generic;
using Core.Data;
using Core.Events;
using UnityEngine;

namespace Gameplay.Genome
{
    /// <summary>
    /// Kept across scenes. After a won fight it drafts distinct random traits from its pool for the
    /// draft panel; a chosen trait's id is stored in the save data.
    /// </summary>
    public class GenomeManager : MonoBehaviour
    {
        [SerializeField] private List<GeneTraitSO> _traitPool = new List<GeneTraitSO>();
        [SerializeField, Min(1)] private int _draftSize = 3;

        public static GenomeManager Instance { get; private set; }

        private IEventBinding<CombatEndedEvent> _combatEndedBinding;

        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            DontDestroyOnLoad(gameObject);
        }

        private void OnEnable()
        {
            _combatEndedBinding = EventBus<CombatEndedEvent>.Bind(OnCombatEnded);
        }

        private void OnDisable()
        {
            _combatEndedBinding?.Unbind();
        }

        /// <summary>
        /// Stores the trait's id once in the save data and saves.
        /// </summary>
        public void SelectTrait(GeneTraitSO trait)
        {
            var ids = SaveManager.Instance.Data.ActiveTraitIds;
            if (!ids.Contains(trait.Id))
                ids.Add(trait.Id);

            SaveManager.Instance.Save();
            Debug.Log($"[GenomeManager] Trait chosen: {trait.Id}");
        }

        private void OnCombatEnded(CombatEndedEvent evt)
        {
            if (!evt.IsVictory) return;

            // Partial Fisher-Yates over a copy: the first draftSize entries are distinct random traits.
            var pool = new List<GeneTraitSO>(_traitPool);
            int count = Mathf.Min(_draftSize, pool.Count);
            for (int i = 0; i < count; i++)
            {
                int j = Random.Range(i, pool.Count);
                (pool[i], pool[j]) = (pool[j], pool[i]);
            }
            var draft = pool.GetRange(0, count);

            Debug.Log($"[GenomeManager] Drafted {draft.Count} traits");
            EventBus<TraitDraftGeneratedEvent>.Raise(new TraitDraftGeneratedEvent(draft));
        }
    }
}
