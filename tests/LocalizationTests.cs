/*
 * Checks the language buttons on the settings screen against LocalizationManager: which button is
 * lit, what GetTranslation returns, and that LocalizedText labels pick up a switch. Labels are
 * made both by the scene and, at run time, by a helper that adds a text component and a
 * LocalizedText key to a new object. Two rules are also checked: an unknown key comes back as
 * itself, and a disabled label ignores a switch. The last test removes the manager and checks that
 * the switcher only logs and labels show their raw keys.
 */
using Core.Events;
using Core.Localization;
using TMPro;
using UI.Localization;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class LocalizationTests : GameTest
    {
        /// <summary>
        /// The language shown as current is read from the button's normal colour: green when
        /// chosen, white when not.
        /// </summary>
        private static Color Highlight(string button) => Find<Button>("UIManager/SettingsScreen/" + button).colors.normalColor;

        private static TextMeshProUGUI LocalizedLabel(string key)
        {
            // The text component is added before LocalizedText, so it is there when the key is
            // set, and the tests read the text with no frame step in between.
            var go = new GameObject("Label", typeof(RectTransform));
            var label = go.AddComponent<TextMeshProUGUI>();
            go.AddComponent<LocalizedText>().LocalizationKey = key;
            return label;
        }

        [Fact]
        public void TheSwitcherChangesLanguageHighlightAndTheDraftsLocalizedTexts()
        {
            StartAtMenu();
            Run("click SettingsButton");
            Assert.Equal((Color.green, Color.white), (Highlight("EnglishButton"), Highlight("RussianButton")));
            Run("click RussianButton");
            Assert.Equal((Color.white, Color.green), (Highlight("EnglishButton"), Highlight("RussianButton")));
            Assert.Equal("Удар", LocalizationManager.Instance.GetTranslation("card_strike_name"));

            Run("click BackButton", "click PlayButton", "wait 1.5");
            EventBus<CombatEndedEvent>.Raise(new CombatEndedEvent(true, null));
            Run("wait 1");
            var name = Example.Scenes.Find("trait:1").transform.Find("Name");
            var label = name.GetComponent<TextMeshProUGUI>();
            Assert.Equal(LocalizationManager.Instance.GetTranslation(name.GetComponent<LocalizedText>().LocalizationKey), label.text);
            // The card name is written wholly in Cyrillic letters and spaces, so the draft was
            // filled in Russian.
            Assert.Matches("^[А-яё ]+$", label.text);

            Run("call LocalizationManager.SwitchLanguage English");
            // The shown card changes at once when the language is switched back.
            Assert.Matches("^[A-Za-z ]+$", label.text);
        }

        [Fact]
        public void AMissingTranslationFallsBackToItsKeyAndTextsFollowTheLanguageWhileEnabled()
        {
            StartGame();
            var manager = LocalizationManager.Instance;
            manager.SwitchLanguage(Language.Russian);
            Assert.Equal("no_such_key", manager.GetTranslation("no_such_key"));
            // A null key gives an empty string, not the key.
            Assert.Equal("", manager.GetTranslation(null));

            var label = LocalizedLabel("card_defend_name");
            Assert.Equal("Защита", label.text);
            manager.SwitchLanguage(Language.English);
            Assert.Equal("Defend", label.text);
            // A label that is switched off keeps its old text through the next switch.
            label.gameObject.SetActive(false);
            manager.SwitchLanguage(Language.Russian);
            Assert.Equal("Defend", label.text);
        }

        [Fact]
        public void WithoutAManagerTextsShowTheirKeysAndTheSwitcherOnlyLogs()
        {
            StartAtMenu();
            Run("click SettingsButton");
            Object.Destroy(Host.Find("LocalizationManager"));
            // Object.Destroy takes effect only at the end of the frame, so one step is needed
            // before the manager is gone.
            Host.Step();
            Run("click RussianButton");
            Assert.True(Logged("[LanguageSwitcher] LocalizationManager not found!"));
            // The switch fails, so the English button stays lit.
            Assert.Equal(Color.green, Highlight("EnglishButton"));
            Assert.Equal("card_strike_name", LocalizedLabel("card_strike_name").text);
        }
    }
}
