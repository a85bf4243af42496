// Combat: the Game scene's fight as the example plays it, then the rules it rests on. Cards are played
// as CardUI plays them (a CardPlayedEvent on the EventBus) where a test needs a card the hand may not hold.
using System.Collections.Generic;
using System.Linq;
using Core.Events;
using Example;
using Gameplay.Cards;
using Gameplay.Combat;
using Gameplay.Core;
using UnityEngine;
using Xunit;
using State = Gameplay.Combat.TurnManager.TurnState;

namespace Tests
{
    /// <summary>For the fight tests: cards by id, plays as CardUI raises them, a fight won in one card.</summary>
    internal static class Fight
    {
        public static TurnManager Turn => TurnManager.Instance;
        public static CardData Card(string id) => Resources.FindObjectsOfTypeAll<CardData>().First(c => c.id == id);
        public static EnemyEntity Enemy(string name) => Scenes.Find(name).GetComponent<EnemyEntity>();
        public static void Play(string id, EnemyEntity target = null) =>
            EventBus<CardPlayedEvent>.Raise(new CardPlayedEvent(Card(id), target));

        /// <summary>Leaves every enemy at 1 HP, then Cleave ends the fight.</summary>
        public static void Win()
        {
            foreach (var enemy in Turn.Enemies.ToList()) enemy.TakeDamage(enemy.HP - 1, null);
            Play("cleave");
        }

        /// <summary>The text of a child ("Visuals/Name") of a scene object ("card:2").</summary>
        public static string Text(string path, string child) =>
            Scenes.Find(path).transform.Find(child).GetComponent<TMPro.TextMeshProUGUI>().text;
    }

    public class CombatTests : GameTest
    {
        private static TurnManager Turn => TurnManager.Instance;
        private static RunManager RunState => RunManager.Instance;

        [Fact]
        public void TheStageStartsTheFightAndTheTurnPassesToTheEnemiesAndBack()
        {
            Random.InitState(10); // hand: bandage, strike, strike, focus, strike; both enemies intend to attack
            StartFight();
            Assert.Equal((State.PlayerTurn, 3, 2), (Turn.CurrentState, Turn.CurrentEnergy, Turn.Enemies.Count));
            Assert.NotNull(Scenes.Find("card:5"));
            Assert.Contains("Intent: Attack 5", Fight.Text("Enemies", "Slime/Status"));

            Run("click card:1", "wait 0.1", "click card:1", "wait 0.1", "click card:1", "wait 0.1");
            Assert.Equal((6, 0), (Fight.Enemy("Slime").HP, Turn.CurrentEnergy)); // two strikes at the weakest enemy

            Run("wait 0.5"); // nothing left is affordable: the turn ends by itself
            Assert.Equal(State.EnemyTurn, Turn.CurrentState);
            Assert.Null(Scenes.Find("card:1"));

            Run("wait 2.5");
            Assert.True(Logged("[EnemyEntity] Cultist attacks for 7"));
            Assert.Equal(88, RunState.CurrentHP);
            Assert.Equal((State.PlayerTurn, 3, 5), (Turn.CurrentState, Turn.CurrentEnergy, DeckManager.Instance.GetHandCount()));
            Assert.NotNull(Scenes.Find("card:5"));
        }

        [Fact]
        public void AWinAddsARewardCardForTheNextFightAndABossWinEndsTheRun()
        {
            StartFight();
            Fight.Win();
            Assert.Equal(State.Victory, Turn.CurrentState);
            Assert.Equal((11, 1), (RunState.CurrentDeck.Count, RunState.NodesCleared));
            Assert.Null(Scenes.Find("VictoryPanel"));

            Run("scene Game", "wait 1.5");
            Assert.True(Logged("Колода инициализирована из RunManager. Карт: 11"));
            Run("call RunManager.SetCurrentNodeType Boss");
            Fight.Win();
            Assert.True(Logged("Босс повержен! Победа в забеге!"));
            Assert.NotNull(Scenes.Find("VictoryPanel"));
            Assert.Equal((11, 1), (RunState.CurrentDeck.Count, RunState.NodesCleared));
            Assert.Equal(1, Host.Log.Count(line => line.Contains("[GenomeManager] Drafted")));
        }

        [Fact]
        public void DefeatShowsGameOverAndTheReloadedStageStartsANewRun()
        {
            Random.InitState(10); // both enemies intend to attack
            StartFight();
            Run("call RunManager.TakeDamage 99", "call TurnManager.EndPlayerTurn", "wait 3");
            Assert.Equal((State.Defeat, 0), (Turn.CurrentState, RunState.CurrentHP)); // no new turn after the killing blow
            Assert.Equal(1, Host.Log.Count(line => line.Contains("Ход игрока")));
            Assert.NotNull(Scenes.Find("GameOverPanel"));
            Assert.Equal(10, RunState.CurrentDeck.Count);

            Run("scene Game", "wait 1.5");
            Assert.Equal((State.PlayerTurn, 100), (Turn.CurrentState, RunState.CurrentHP));
            Assert.Null(Scenes.Find("GameOverPanel"));
        }

        [Fact]
        public void BlockAbsorbsDamageAndEachEffectAppliesItsBaseValue()
        {
            Random.InitState(1); // hand: bandage, cleave, blood_pact, defend, strike; both enemies intend to block
            StartFight();
            Fight.Play("adrenaline");
            Assert.Equal(4, Turn.CurrentEnergy); // energy gain goes past the maximum
            Fight.Play("defend"); // at combo x1.25: block takes the raw value
            Assert.Equal(5, Turn.currentPlayerBlock);

            Turn.DamagePlayer(3);
            Assert.Equal((2, 100), (Turn.currentPlayerBlock, RunState.CurrentHP));
            Turn.DamagePlayer(10);
            Assert.Equal((0, 92), (Turn.currentPlayerBlock, RunState.CurrentHP));

            Fight.Play("bandage");
            Fight.Play("blood_pact");
            Assert.Equal(94, RunState.CurrentHP);
            int hand = DeckManager.Instance.GetHandCount();
            Fight.Play("focus");
            Assert.Equal((hand + 2, 1), (DeckManager.Instance.GetHandCount(), Turn.CurrentEnergy));

            Run("call TurnManager.EndPlayerTurn", "wait 3"); // both enemies block; their block lasts into this turn
            Fight.Play("strike", Fight.Enemy("Slime"));
            Assert.Equal(16, Fight.Enemy("Slime").HP);
        }

        [Fact]
        public void ComboStepsOnRisingCostsUpToItsCapResetsOtherwiseAndAtTheNextTurn()
        {
            StartFight();
            Host.Set(ComboManager.Instance, "_maxComboSteps", 2);
            Turn.maxEnergy = 10;
            Run("call TurnManager.StartPlayerTurn");
            var (slime, cultist) = (Fight.Enemy("Slime"), Fight.Enemy("Cultist"));

            Fight.Play("quick_slash", cultist); // cost 0 at x1: 4
            Fight.Play("strike", cultist);      // cost 1 at x1.25: 7.5 rounds to 8
            Fight.Play("cleave");               // cost 2 at x1.5: 8 to all
            Assert.Equal((10, 4, 2), (slime.HP, cultist.HP, ComboManager.Instance.CurrentComboLevel));

            Fight.Play("focus"); // cost 1 breaks the streak
            Assert.Equal(0, ComboManager.Instance.CurrentComboLevel);
            Fight.Play("iron_wall"); // cost 2 steps from the card that broke it
            Assert.Equal(1, ComboManager.Instance.CurrentComboLevel);

            Run("call TurnManager.EndPlayerTurn", "wait 3");
            Assert.Equal((State.PlayerTurn, 0), (Turn.CurrentState, ComboManager.Instance.CurrentComboLevel));
            Fight.Play("adrenaline"); // a cost 0 card starts a new streak
            Assert.Equal(1, ComboManager.Instance.CurrentComboLevel);
        }

        [Fact]
        public void AnUnaffordableCardIsRefusedAndTheTurnEndsByItselfOnlyWhenNothingIsAffordable()
        {
            Random.InitState(1); // hand: bandage, cleave, blood_pact, defend, strike
            StartFight();
            int failures = 0;
            using var binding = EventBus<CardPlayFailedEvent>.Bind(_ => failures++);
            Fight.Play("cleave");
            Fight.Play("cleave");
            Assert.Equal((1, 1, 13), (failures, Turn.CurrentEnergy, Fight.Enemy("Slime").HP));

            Fight.Play("strike", Fight.Enemy("Cultist"));
            Run("wait 1"); // energy 0, but blood_pact costs 0
            Assert.Equal(State.PlayerTurn, Turn.CurrentState);
            Fight.Play("blood_pact");
            Run("wait 0.6");
            Assert.Equal(State.EnemyTurn, Turn.CurrentState);

            Turn.maxEnergy = 10;
            Run("wait 2.5"); // an emptied hand ends the next turn too
            while (DeckManager.Instance.GetHandCount() > 0) Fight.Play(DeckManager.Instance.Hand[0].id);
            Run("wait 0.6");
            Assert.Equal(State.EnemyTurn, Turn.CurrentState);
        }

        [Fact]
        public void TheHandCapLimitsDrawsAndAnEmptyDrawPileReshufflesTheDiscards()
        {
            StartFight();
            var deck = DeckManager.Instance;
            Turn.maxHandSize = 7;
            Run("call TurnManager.StartPlayerTurn");
            Assert.Equal(7, deck.GetHandCount());
            Run("call TurnManager.StartPlayerTurn");
            Assert.Equal(7, deck.GetHandCount());

            deck.DiscardHand();
            deck.DrawCards(5); // 3 left in the draw pile, then the 7 discards are shuffled in
            Assert.Equal(5, deck.GetHandCount());
            deck.DrawCards(10); // both piles run dry at 10
            Assert.Equal(RunState.CurrentDeck.Select(c => c.id).OrderBy(id => id), deck.Hand.Select(c => c.id).OrderBy(id => id));
        }

        [Fact]
        public void TheRewardRarityFollowsTheRollThresholds()
        {
            Scenes.Register();
            var pool = (CardRewardPool)Scenes.Assets["RewardPool"];
            var tiers = new (float roll, List<CardData> tier)[]
                { (0.699f, pool.commonCards), (0.7f, pool.uncommonCards), (0.949f, pool.uncommonCards), (0.95f, pool.rareCards) };
            foreach (var (roll, tier) in tiers)
            {
                // A seed whose first roll lands just at this value.
                int seed = Enumerable.Range(0, 100000).First(s => { Random.InitState(s); float v = Random.value; return v >= roll && v < roll + 0.001f; });
                Random.InitState(seed);
                Assert.Contains(pool.GetRandomCard(), tier);
            }
            pool.rareCards.Clear();
            Random.InitState(Enumerable.Range(0, 100000).First(s => { Random.InitState(s); return Random.value >= 0.95f; }));
            Assert.Null(pool.GetRandomCard());
        }
    }
}
