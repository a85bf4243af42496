// Hand: the CardUI cards of the Game scene's hand, hovered and clicked as the example's pointer commands do.
using System.Linq;
using Core.Events;
using Example;
using Gameplay.Combat;
using Xunit;

namespace Tests
{
    public class HandTests : GameTest
    {
        /// <summary>The names of the hand's cards, in order.</summary>
        private static string[] Names() =>
            Enumerable.Range(1, 10).TakeWhile(n => Scenes.Find("card:" + n) != null).Select(n => Fight.Text("card:" + n, "Visuals/Name")).ToArray();

        /// <summary>The enemies' markers that are on.</summary>
        private static string Marks() => string.Join(" ", new[] { "Slime", "Cultist" }
            .SelectMany(e => new[] { e + "/TargetHighlight", e + "/LethalMark" }).Where(path => Scenes.Find(path) != null));

        [Fact]
        public void DrawnCardsShowInTheHandHoverPreviewsTheTargetAndClickPlays()
        {
            UnityEngine.Random.InitState(12); // hand: adrenaline, cleave, defend, strike, strike
            StartFight();
            Assert.Equal(new[] { "Adrenaline", "Cleave", "Defend", "Strike", "Strike" }, Names());

            Run("hover card:4"); // Strike previews the weakest enemy
            Assert.Equal("Slime/TargetHighlight", Marks());
            var slime = Fight.Enemy("Slime");
            slime.TakeDamage(12, null);
            Run("exit card:4", "hover card:4"); // 6 damage against 6 HP is lethal
            Assert.Equal("Slime/TargetHighlight Slime/LethalMark", Marks());
            slime.TakeDamage(1, null);
            Run("hover card:2"); // Cleave previews every enemy: 5 against 5 HP is lethal
            Assert.Equal("Slime/TargetHighlight Slime/LethalMark Cultist/TargetHighlight", Marks());

            Run("click card:4", "wait 0.1");
            Assert.True(slime.IsDead);
            Assert.Equal(new[] { "Adrenaline", "Cleave", "Defend", "Strike" }, Names());
            Assert.Equal("", Marks());
        }

        [Fact]
        public void AnUnaffordableCardShakesAndAFailedPlayReturnsTheCard()
        {
            UnityEngine.Random.InitState(12); // hand: adrenaline, cleave, defend, strike, strike
            StartFight();
            Run("click card:2", "wait 0.1", "click card:2", "wait 0.1"); // Cleave and Defend spend the energy
            Assert.Equal(0, TurnManager.Instance.CurrentEnergy);

            var strike = Scenes.Find("card:2").transform.Find("Visuals");
            Run("click card:2");
            Assert.NotEqual(0f, strike.localPosition.x);
            Run("wait 0.5");
            Assert.Equal((0f, 13), (strike.localPosition.x, Fight.Enemy("Slime").HP));
            Assert.Equal(new[] { "Adrenaline", "Strike", "Strike" }, Names());

            // A failure reported while the play is pending (as TurnManager reports a shortfall) brings the card back.
            Run("click card:1");
            EventBus<CardPlayFailedEvent>.Raise(new CardPlayFailedEvent(Fight.Card("adrenaline")));
            Run("wait 0.5");
            Assert.Equal(new[] { "Adrenaline", "Strike", "Strike" }, Names());
        }

        [Fact]
        public void CardTextsFollowTheComboAndTheLanguage()
        {
            UnityEngine.Random.InitState(12); // hand: adrenaline, cleave, defend, strike, strike
            StartFight();
            Run("click card:1", "wait 0.1"); // cost 0: the combo steps to x1.25
            Assert.Equal("<color=#FFFF00>8</color>", Fight.Text("card:3", "Visuals/Value")); // Strike: 6 x 1.25
            Assert.Equal("Deal <color=#FFFF00>8</color> damage to the weakest enemy.", Fight.Text("card:3", "Visuals/Description"));
            Assert.Equal("Gain <color=#FFFF00>5</color> Block.", Fight.Text("card:2", "Visuals/Description")); // only Damage uses the combo

            Run("call UnifiedUIController.OpenSettings", "click RussianButton");
            Assert.Equal("Удар", Fight.Text("card:3", "Visuals/Name"));
            Assert.Equal("Нанести <color=#FFFF00>8</color> урона самому слабому врагу.", Fight.Text("card:3", "Visuals/Description"));
        }
    }
}
