// Saved volumes and graphics applied at start: the Boot scene's AudioMixerBootstrapper,
// GlobalAudioInitializer, AudioPersistenceFixer and GraphicsPersistenceFixer over values saved in PlayerPrefs.
using Example;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

namespace Tests
{
    public class SettingsPersistenceTests : GameTest
    {
        /// <summary>
        /// GetFloat returns false for a parameter the mixer does not expose, and the assert message
        /// names that parameter.
        /// </summary>
        private static float Db(string parameter)
        {
            Assert.True(((AudioMixer)Scenes.Assets["MainMixer"]).GetFloat(parameter, out float value), parameter);
            return value;
        }

        [Fact]
        public void SavedLinearVolumesReachTheMixerInDecibels()
        {
            // The values are saved before StartGame, so boot reads them.
            PlayerPrefs.SetFloat("SavedMusicVol", 0.5f);
            PlayerPrefs.SetFloat("SavedSFXVol", 0.00005f); // below the bootstrapper's floor: silence
            PlayerPrefs.SetFloat("SavedUIVol", 0f);
            StartGame();
            Run("wait 0.3");
            // A linear 0.5 becomes 20·log10(0.5) ≈ -6.02 dB, and an unsaved 0.75 becomes ≈ -2.50
            // dB; both 0 and the tiny SFX value land at -80.
            Assert.Equal(-6.02f, Db("MusicVolume"), 2);
            Assert.Equal(-80f, Db("SFXVolume"));
            Assert.Equal(-80f, Db("UIVolume"));
            Assert.Equal(-2.50f, Db("AmbienceVolume"), 2); // never saved: 0.75
            Assert.True(Logged("[AudioPersistenceFixer] Applied saved volume settings on startup."));
        }

        [Fact]
        public void SavedGraphicsAreAppliedAtStartAndSavedBackOnQuit()
        {
            PlayerPrefs.SetInt("GraphicsControl.Width", 1280);
            PlayerPrefs.SetInt("GraphicsControl.Height", 720);
            PlayerPrefs.SetInt("GraphicsControl.Quality", 0);
            StartGame();
            Run("wait 0.1");
            Assert.Equal((1280, 720, 0), (Screen.width, Screen.height, QualitySettings.GetQualityLevel()));

            // Changing the pref after start is overwritten on quit by the applied 1280.
            PlayerPrefs.SetInt("GraphicsControl.Width", 800);
            Run("quit");
            Assert.Equal(1280, PlayerPrefs.GetInt("GraphicsControl.Width"));
        }
    }
}
