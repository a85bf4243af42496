// Run state: RunManager as the main menu's Play starts it, then its health, deck and reset rules.
using System.Collections.Generic;
using System.Linq;
using Gameplay.Cards;
using Gameplay.Core;
using Map;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class RunTests : GameTest
    {
        private static RunManager RunState => RunManager.Instance;

        [Fact]
        public void PlayStartsARunFromACopyOfTheStartingDeckAtFullHealthWithAMap()
        {
            StartAtMenu();
            Run("click PlayButton");
            // The new deck holds the starting cards in this order.
            Assert.Equal(new[] { "strike", "strike", "strike", "defend", "defend", "cleave", "focus", "adrenaline", "bandage", "blood_pact" },
                RunState.CurrentDeck.Select(c => c.id));
            // A run starts at 100 of 100 HP, in act 1, with no nodes cleared.
            Assert.Equal((100, 100, 1, 0), (RunState.CurrentHP, RunState.MaxHP, RunState.CurrentAct, RunState.NodesCleared));
            // The generated map always ends with a boss node.
            Assert.Equal(NodeType.Boss, RunState.CurrentMap.nodes.Last().nodeType);

            // What happens in a run does not reach the next one.
            RunState.AddCardToDeck(Fight.Card("heavy_blow"));
            RunState.TakeDamage(40);
            RunState.CompleteNode();
            RunState.NextAct();
            RunState.SetCurrentNodeType(NodeType.Boss);
            Run("call RunManager.StartNewRun");
            // The added card, the lost HP, the cleared node and the later act are all gone after a
            // new run.
            Assert.Equal((10, 100, 1, 0), (RunState.CurrentDeck.Count, RunState.CurrentHP, RunState.CurrentAct, RunState.NodesCleared));
            // The current node type is cleared too.
            Assert.Null(RunState.CurrentNodeType);
        }

        [Fact]
        public void HealthStaysBetweenZeroAndMaxAndAResetEmptiesTheRun()
        {
            StartGame();
            Run("call RunManager.StartNewRun", "call RunManager.TakeDamage 30", "call RunManager.Heal 50");
            // 100 − 30 = 70, and healing 50 would reach 120, so HP stops at 100 and only 30 is
            // reported as healed.
            Assert.Equal(100, RunState.CurrentHP);
            Assert.True(Logged("Игрок исцелён на 30"));

            Run("call RunManager.TakeDamage 150");
            // Damage beyond the HP left stops at 0 and counts as death.
            Assert.Equal(0, RunState.CurrentHP);
            Assert.False(RunState.IsPlayerAlive());
            Assert.True(Logged("Игрок погиб!"));

            Run("call RunManager.StartNewRun", "call RunManager.ResetRun");
            // A reset leaves no deck, no HP, no act and no map, unlike a new run.
            Assert.Equal((0, 0, 0), (RunState.CurrentDeck.Count, RunState.CurrentHP, RunState.CurrentAct));
            Assert.Null(RunState.CurrentMap);
        }

        [Fact]
        public void DeckEditsTakeOneCopyACustomDeckReplacesTheStartingOneAndTheRunOutlivesABootReload()
        {
            StartGame();
            Host.Step(2); // on to the splash, so that Boot can be opened again below
            var run = RunState;
            run.StartNewRun();
            run.AddCardToDeck(null);
            // A null card is only logged and not added, so the deck stays at 10.
            Assert.True(Logged("Попытка добавить null карту"));
            run.RemoveCardFromDeck(Fight.Card("strike"));
            // One copy is removed: the deck goes from 10 to 9, and the three strikes become two.
            Assert.Equal((9, 2), (run.CurrentDeck.Count, run.CurrentDeck.Count(c => c.id == "strike")));

            run.StartNewRun(new List<CardData> { Fight.Card("cleave") });
            Assert.Equal(new[] { "cleave" }, run.CurrentDeck.Select(c => c.id));
            // An empty list falls back to the 10-card starting deck.
            run.StartNewRun(new List<CardData>());
            Assert.Equal(10, run.CurrentDeck.Count);

            run.TakeDamage(25);
            Run("scene Boot", "wait 0.1");
            Assert.Same(run, RunState);
            // Reloading Boot keeps the same RunManager with its 75 HP and makes no second one.
            Assert.Equal((75, 1), (run.CurrentHP, Object.FindObjectsByType<RunManager>(FindObjectsSortMode.None).Length));
        }
    }
}
