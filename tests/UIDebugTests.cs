/*
 * UIClickDebugger is checked on the main menu's UIDocument: its click and pointer logs, its
 * visibility and picking-mode reports and its force fix. A disabled debugger must log nothing. A
 * last test checks that the fight scene's hover hint changes alpha on hover and restores it on
 * exit.
 */
using Template.UI;
using UI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UIElements;
using Xunit;
using Button = UnityEngine.UIElements.Button;

namespace Tests
{
    public class UIDebugTests : GameTest
    {
        /// <summary>
        /// This queries the MainMenu document's visual tree by element name and returns null when
        /// no button has that name.
        /// </summary>
        private static Button MenuButton(string name) =>
            Find<UIDocument>("MainMenu").rootVisualElement.Q<Button>(name);

        [Fact]
        public void TheClickDebuggerLogsClicksAndItsChecksReportTheMenu()
        {
            StartAtMenu();
            Run("click SettingsButton");
            // Both the click and the pointer-down entries give the full element path from the menu
            // container down.
            Assert.True(Logged("[UIClickDebugger] <color=green>CLICK</color> on: MainMenu-container/MainMenuPanel/ButtonContainer/SettingsButton"));
            Assert.True(Logged("[UIClickDebugger] PointerDown on: MainMenu-container/MainMenuPanel/ButtonContainer/SettingsButton"));

            Run("call UIClickDebugger.CheckAllUIDocuments");
            Assert.True(Logged("[VISIBLE] MainMenu"));
            // Setting Ignore makes the analysis flag QuitButton, while PlayButton stays at
            // Position.
            MenuButton("QuitButton").pickingMode = PickingMode.Ignore;
            Run("call UIClickDebugger.AnalyzePickingModes");
            Assert.True(Logged("      [Button] QuitButton - PickingMode: Ignore <-- PROBLEM: Ignore mode!"));
            Assert.True(Logged("      [Button] PlayButton - PickingMode: Position"));

            Run("call UIClickDebugger.ForceFixAllInteractiveElements");
            // Exactly one element, QuitButton, was fixed in the only document.
            Assert.True(Logged("=== Fixed 1 elements across 1 UIDocuments ==="));
            Assert.Equal(PickingMode.Position, MenuButton("QuitButton").pickingMode);
        }

        [Fact]
        public void ADisabledClickDebuggerLogsNothingAndAHiddenMenuIsReportedHidden()
        {
            StartAtMenu();
            var debugger = Find<UIClickDebugger>("MainMenu");
            debugger.enabled = false;
            Run("click SettingsButton");
            Assert.False(Logged("CLICK</color>"));

            debugger.enabled = true;
            // After the play click hides the menu, the check reports it hidden; only this click
            // logged, since nothing was logged while the debugger was disabled.
            Host.ClickElement("PlayButton"); // the menu hides itself at once
            Run("call UIClickDebugger.CheckAllUIDocuments");
            Assert.True(Logged("[HIDDEN] MainMenu"));
            Assert.Single(Host.Log, line => line.Contains("CLICK</color>"));
        }

        [Fact]
        public void TheHoverHintTakesTheHoverColourAndReturnsToNormal()
        {
            StartFight();
            var image = Find<Image>("Canvas/HoverHint");
            // The alpha is 0.1 at rest and 0.3 on hover, compared to three decimal places.
            Assert.Equal(0.1f, image.color.a, 3);
            Run("hover Canvas/HoverHint");
            Assert.Equal(0.3f, image.color.a, 3);
            Run("exit Canvas/HoverHint");
            Assert.Equal(0.1f, image.color.a, 3);
        }
    }
}
