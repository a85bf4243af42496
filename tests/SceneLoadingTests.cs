/*
 * SceneLoader is tested through the loading screen, with progress trackers, as instant loads, as
 * reloads and when Boot is loaded a second time. StartCounting swaps the loader's serialized start
 * and complete events for counting ones, so each test can see how often a load begins and ends.
 * xUnit makes a new instance per test, so the counters start at zero every time.
 */
using Core;
using Core.Localization;
using Core.UI;
using Esper.Freeloader;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class SceneLoadingTests : GameTest
    {
        /// <summary>
        /// These count how often the swapped-in load start and load complete events fire.
        /// </summary>
        private int _started, _completed;

        private static string Active => SceneManager.GetActiveScene().name;

        /// <summary>Starts at the menu with the loader's serialized load events counted, as wired in the inspector.</summary>
        private SceneLoader StartCounting()
        {
            StartAtMenu();
            var loader = SceneLoader.Instance;
            var start = new UnityEvent();
            start.AddListener(() => _started++);
            var complete = new UnityEvent();
            complete.AddListener(() => _completed++);
            // The private serialized fields are replaced by name, and this must come after
            // StartAtMenu because only then does SceneLoader.Instance exist.
            Host.Set(loader, "_onLoadStart", start);
            Host.Set(loader, "_onLoadComplete", complete);
            return loader;
        }

        [Fact]
        public void FreeloaderDemoLoadsThroughTheLoadingScreenAndLoadsSceneToLoadOnceItsProcessIsDone()
        {
            StartAtMenu();
            Run("call SceneLoader.LoadScene FreeloaderDemo");
            Assert.Contains("Loading screen: loading 'FreeloaderDemo'", Host.Look());

            // After 3 s the demo scene is active and shows the loading text, and 10 s later it has
            // moved on to SceneToLoad with the loading screen gone.
            Run("wait 3");
            Assert.Equal("FreeloaderDemo", Active);
            Assert.Contains("Loading screen: Loading... ", Host.Look());

            Run("wait 10");
            Assert.Equal("SceneToLoad", Active);
            Assert.Contains("\"SceneToLoad is loaded\"", Host.Look());
            Assert.DoesNotContain("Loading screen", Host.Look());
        }

        [Fact]
        public void LoadingWithProcessesWaitsForEveryTrackerAndCompletesOncePerLoad()
        {
            var loader = StartCounting();
            // The lambdas capture a and b, so setting them later changes what the trackers report.
            float a = 0f, b = 0f;
            loader.LoadSceneWithProcesses("SceneToLoad", new LoadingProgressTracker("Cards", () => a),
                new LoadingProgressTracker("Map", () => b));
            a = 100f;
            b = 50f;
            // Cards is at 100 but Map at 50, so the load stays on MainMenu and the screen shows
            // the tracker that is still running.
            Run("wait 1");
            Assert.True(loader.IsLoading);
            Assert.Equal("MainMenu", Active);
            Assert.Contains("Loading screen: Map 50%", Host.Look());

            // Once both trackers reach 100 the scene switches within 0.2 s and each event has
            // fired once.
            b = 100f;
            Run("wait 0.2");
            Assert.False(loader.IsLoading);
            Assert.Equal("SceneToLoad", Active);
            Assert.Equal((1, 1), (_started, _completed));

            // A plain name load afterwards adds exactly one start and one complete.
            loader.LoadScene("MainMenu");
            Run("wait 0.2");
            Assert.Equal("MainMenu", Active);
            Assert.Equal((2, 2), (_started, _completed));
        }

        [Fact]
        public void NameLoadsFollowTheDefaultSettingWhileIndexLoadsUseTheLoadingScreen()
        {
            var loader = StartCounting();
            // An empty name loads nothing and raises no start event, so MainMenu stays active.
            loader.LoadScene("");
            Host.Step();
            Assert.Equal(("MainMenu", 0), (Active, _started));

            // With the default loading screen turned off, a name load is instant: IsLoading is
            // false at once and the scene changes on the next step.
            Host.Set(loader, "_useFreeloaderByDefault", false);
            loader.LoadScene("SceneToLoad");
            Assert.False(loader.IsLoading);
            Assert.Equal(1, _completed); // an instant load completes before the scene has changed
            Host.Step();
            Assert.Equal("SceneToLoad", Active);

            // An index load ignores that setting and goes through the loading screen, and index 2
            // brings back MainMenu.
            loader.LoadScene(2);
            Assert.True(loader.IsLoading);
            Run("wait 0.2");
            Assert.Equal("MainMenu", Active);
            // The instant name load and the index load each raised one start and one complete.
            Assert.Equal((2, 2), (_started, _completed));
        }

        [Fact]
        public void WithoutALoadingScreenEveryLoadIsInstant()
        {
            var loader = StartCounting();
            // Unity destroys objects at the end of a frame, so a step follows before the loader
            // sees the screen gone.
            Object.Destroy(Host.Find("LoadingScreen"));
            Host.Step();

            loader.LoadScene("SceneToLoad");
            Host.Step();
            Assert.Equal("SceneToLoad", Active);
            loader.LoadScene(2);
            Host.Step();
            Assert.Equal("MainMenu", Active);
            // The tracker never reaches 100, yet the load still happens, because without the
            // screen no tracker is waited on.
            loader.LoadSceneWithProcesses("SceneToLoad", new LoadingProgressTracker("Never", () => 0f));
            Host.Step();
            Assert.Equal("SceneToLoad", Active);
            Assert.Equal((1, 1), (_started, _completed)); // the index and process paths raise no events
        }

        [Fact]
        public void ReloadRebuildsTheActiveSceneWithAndWithoutTheLoadingScreen()
        {
            StartAtMenu();
            var menu = Host.Find("MainMenu");
            Run("call SceneLoader.ReloadCurrentScene", "wait 0.2");
            Assert.True(Logged("[LoadingScreen] Loaded 'MainMenu'."));
            // A destroyed Unity object only equals null through Unity's == operator, which
            // Assert.Null does not use.
            Assert.True(menu == null);
            var reloaded = Host.Find("MainMenu");
            Assert.NotNull(reloaded);

            Run("call SceneLoader.ReloadCurrentSceneInstant");
            Assert.True(reloaded == null);
            // The instant reload adds no second loading line, so the only "Loading" entry in the
            // log comes from the first reload.
            Assert.Single(Host.Log, line => line.Contains("[LoadingScreen] Loading"));
            Assert.Equal("MainMenu", Active);
            Assert.Contains("[Button PlayButton \"Play\"]", Host.Look());
        }

        [Fact]
        public void LoadingBootAgainKeepsTheFirstKeptManagers()
        {
            StartAtMenu();
            var (loader, ui, localization) = (SceneLoader.Instance, UIManager.Instance, LocalizationManager.Instance);
            // Loading Boot again must not replace the kept managers: each instance stays the same
            // and exactly one of each exists.
            Run("scene Boot", "wait 0.1");
            Assert.Same(loader, SceneLoader.Instance);
            Assert.Same(ui, UIManager.Instance);
            Assert.Same(localization, LocalizationManager.Instance);
            Assert.Single(Object.FindObjectsByType<SceneLoader>(FindObjectsSortMode.None));
            Assert.Single(Object.FindObjectsByType<UIManager>(FindObjectsSortMode.None));
            Assert.Single(Object.FindObjectsByType<LocalizationManager>(FindObjectsSortMode.None));
        }
    }
}
