// Trait draft: the draft panel after a won fight, the choice recorded in the save, and the draft's rules.
using System.Collections.Generic;
using System.Linq;
using Core.Data;
using Core.Events;
using Core.Localization;
using Example;
using Gameplay.Genome;
using UI;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class DraftTests : GameTest
    {
        [Fact]
        public void AWonFightOpensTheDraftAndTheChosenTraitIsSaved()
        {
            StartFight();
            Fight.Win();
            Run("wait 1");
            var panel = Find<CanvasGroup>("DraftPanel");
            // A second after the win, the fade-in is over and the panel takes clicks.
            Assert.Equal((1f, true), (panel.alpha, panel.interactable));
            // Three cards, trait:1 to trait:3, are offered, and never a fourth.
            Assert.NotNull(Scenes.Find("trait:3"));
            Assert.Null(Scenes.Find("trait:4"));
            Assert.True(UnifiedUIController.IsGameplayBlocked);

            // The shown name is mapped back to its asset by comparing translations, and Single
            // throws unless exactly one trait has that name.
            string name = Fight.Text("trait:2", "Name");
            var trait = Resources.FindObjectsOfTypeAll<GeneTraitSO>()
                .Single(t => LocalizationManager.Instance.GetTranslation(t.DisplayNameKey) == name);
            Run("click trait:2", "click trait:1", "wait 0.5"); // a click during the fade-out chooses nothing
            Assert.Equal((0f, false), (panel.alpha, panel.interactable));
            // The cards are removed once the fade-out ends.
            Assert.Null(Scenes.Find("trait:1"));
            Assert.False(UnifiedUIController.IsGameplayBlocked);

            // Loading again replaces the data in memory with the file, so the check below reads
            // what was written.
            SaveManager.Instance.Load(); // what is on disk
            Assert.Equal(new[] { trait.Id }, SaveManager.Instance.Data.ActiveTraitIds);

            // A new win opens another draft, which is then still showing when the scene is left.
            EventBus<CombatEndedEvent>.Raise(new CombatEndedEvent(true, null));
            Run("wait 1", "scene Game", "wait 1.5"); // leaving a shown draft releases its lock
            Assert.False(UnifiedUIController.IsGameplayBlocked);
        }

        [Fact]
        public void OnlyAWinDraftsDistinctTraitsAndATraitIsRecordedOnce()
        {
            StartFight();
            var drafts = new List<List<GeneTraitSO>>();
            using (EventBus<TraitDraftGeneratedEvent>.Bind(e => drafts.Add(e.DraftedTraits)))
            {
                // The loss is raised first and is the only one that brings no draft, since 31
                // endings give 30 drafts.
                EventBus<CombatEndedEvent>.Raise(new CombatEndedEvent(false, null));
                for (int i = 0; i < 30; i++) EventBus<CombatEndedEvent>.Raise(new CombatEndedEvent(true, null));
            }
            Assert.Equal(30, drafts.Count);
            Assert.All(drafts, draft => Assert.Equal(3, draft.Distinct().Count()));
            // Across 30 drafts only five different traits ever come up, so every draft is drawn
            // from those five.
            Assert.Equal(5, drafts.SelectMany(draft => draft).Distinct().Count());

            Run("wait 1"); // the panel shows the last draft only
            Assert.Null(Scenes.Find("trait:4"));
            Run("click trait:1");
            // The click chose the first card of the last draft, and choosing the same trait again
            // still leaves a single id in the save.
            GenomeManager.Instance.SelectTrait(drafts.Last()[0]);
            Assert.Equal(new[] { drafts.Last()[0].Id }, SaveManager.Instance.Data.ActiveTraitIds);
        }
    }
}
