/*
 * Startup runs the text job workaround first, then reaches the Splash scene after two steps and
 * moves to MainMenu either after 3.1 s or on any key.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class StartTests : GameTest
    {
        [Fact]
        public void StartRunsTheWorkaroundsThenBootSplashAndMenuOnVideoEnd()
        {
            StartGame();
            Assert.True(Logged("UITK Text Job System disabled successfully."));
            Host.Step(2);
            Assert.Equal("Splash", SceneManager.GetActiveScene().name);

            Host.Advance(3.1f);
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            Assert.Contains("[Button PlayButton \"Play\"]", Host.Look());
        }

        [Fact]
        public void AnyKeySkipsTheSplash()
        {
            StartGame();
            Host.Step(2);
            Run("key space");
            Host.Step();
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        }
    }
}
