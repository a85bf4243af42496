// Base of the tests: each test gets a fresh engine stand-in and its own temp persistentDataPath, and drives the game
// as the example does (the example's scenes, typed commands through Program.Run).
using System;
using System.IO;
using System.Linq;
using Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public abstract class GameTest : IDisposable
    {
        private readonly string _dataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

        protected GameTest()
        {
            Host.Reset();
            Host.SetPersistentDataPath(_dataPath);
        }

        /// <summary>Starts the game as the example does: Boot, then Splash.</summary>
        protected static void StartGame()
        {
            Scenes.Register();
            Host.Start("Boot");
        }

        /// <summary>Starts the game and goes on to the main menu.</summary>
        protected static void StartAtMenu()
        {
            StartGame();
            Run("wait 4");
        }

        /// <summary>Starts a run from the main menu and waits until the fight has begun.</summary>
        protected static void StartFight()
        {
            StartAtMenu();
            Run("click PlayButton", "wait 1.5");
        }

        protected static void Run(params string[] commands)
        {
            foreach (var command in commands) Program.Run(command);
        }

        protected static bool Logged(string fragment) => Host.Log.Any(line => line.Contains(fragment));

        protected static T Find<T>(string path) where T : Component => Scenes.Find(path)?.GetComponent<T>();

        public void Dispose()
        {
            Host.Reset();
            if (Directory.Exists(_dataPath)) Directory.Delete(_dataPath, true);
        }
    }
}
