/*
 * UIManager's screen stack is tested here. Opening a screen either hides the current one or sets
 * it non-interactable beneath an overlay, back pops to the previous screen, and null screens or
 * missing types are logged and ignored. The helper opens settings with its button and adds a
 * second, bare screen to push on top.
 */
using Core.UI;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ScreenTests : GameTest
    {
        /// <summary>Starts at the menu with the settings screen open and a second screen (with its CanvasGroup) beside it.</summary>
        private static (UIScreen settings, CanvasGroup settingsGroup, UIScreen overlay) OpenSettingsBesideAnOverlay()
        {
            StartAtMenu();
            Run("click SettingsButton");
            var go = new GameObject("OverlayScreen");
            // The CanvasGroup is added before the UIScreen, so it is already on the object when
            // the screen component arrives.
            go.AddComponent<CanvasGroup>();
            var settings = Find<UIScreen>("UIManager/SettingsScreen");
            return (settings, settings.GetComponent<CanvasGroup>(), go.AddComponent<UIScreen>());
        }

        [Fact]
        public void AScreenOpenedOverAnotherHidesItAndBackRestoresIt()
        {
            var (settings, group, overlay) = OpenSettingsBesideAnOverlay();
            UIManager.Instance.OpenScreen(overlay);
            Assert.False(settings.gameObject.activeSelf);
            // A screen hidden by another also loses interactability through its CanvasGroup.
            Assert.False(group.interactable);

            Run("call UIManager.ProcessBackPressed");
            Assert.False(overlay.gameObject.activeSelf);
            Assert.Same(settings, UIManager.Instance.CurrentScreen);
            Assert.True(settings.gameObject.activeSelf);
            Assert.True(group.interactable && group.blocksRaycasts);
            Assert.Contains("Title  \"Settings\"", Host.Look());

            // Settings' own back button pops it, leaving the stack empty.
            Run("click BackButton");
            UIManager.Instance.ProcessBackPressed(); // an empty stack ignores back
            Assert.Null(UIManager.Instance.CurrentScreen);
            Assert.False(settings.gameObject.activeSelf);
        }

        [Fact]
        public void AnOverlayLeavesTheScreenBelowShownButNotInteractableAndReopeningTheTopDoesNothing()
        {
            var (settings, group, overlay) = OpenSettingsBesideAnOverlay();
            // With hideCurrent false, settings stays active but neither interactable nor blocking
            // raycasts. Opening the same top screen again is ignored, so a single back returns to
            // settings.
            UIManager.Instance.OpenScreen(overlay, hideCurrent: false);
            UIManager.Instance.OpenScreen(overlay);
            Assert.True(settings.gameObject.activeSelf);
            Assert.False(group.interactable || group.blocksRaycasts);
            Run("click BackButton");
            Assert.False(Logged("[UIScreen] Closed")); // the overlay blocks the screen below

            UIManager.Instance.ProcessBackPressed();
            Assert.Same(settings, UIManager.Instance.CurrentScreen);
            Assert.True(settings.gameObject.activeSelf && group.interactable);

            // No OverlayScreen exists in the scene, so the lookup is logged and nothing changes,
            // just as with the null screen.
            UIManager.Instance.OpenScreen<OverlayScreen>();
            UIManager.Instance.OpenScreen(null);
            Assert.True(Logged("UIManager: Screen of type OverlayScreen not found in scene."));
            Assert.True(Logged("UIManager: Attempted to open a null screen."));
            Assert.Same(settings, UIManager.Instance.CurrentScreen);
        }

        /// <summary>
        /// This empty subclass exists only to give the failing type lookup a type with no instance.
        /// </summary>
        private class OverlayScreen : UIScreen { }
    }
}
