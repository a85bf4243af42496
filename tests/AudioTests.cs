// Audio: AudioManager as the example's AudioDebugger, buttons and HUD drive it, then the crossfade, the pooled
// one-shots and the once-only defeat sound it rests on.
using System.Linq;
using Core.Audio;
using Core.Events;
using Example;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class AudioTests : GameTest
    {
        /// <summary>
        /// Searches inactive children too, so pooled sources that are switched off still count,
        /// which lets a test see whether a source was reused or a new one was made.
        /// </summary>
        private static AudioSource[] Sources(string name) =>
            AudioManager.Instance.GetComponentsInChildren<AudioSource>(true).Where(s => s.name == name).ToArray();
        /// <summary>
        /// Only active children are searched, and a source counts only while it is playing, matched
        /// by the name of its clip asset.
        /// </summary>
        private static AudioSource[] Playing(string clip) =>
            AudioManager.Instance.GetComponentsInChildren<AudioSource>().Where(s => s.isPlaying && s.clip.name == clip).ToArray();
        /// <summary>
        /// The two music players are told apart by GameObject name; indexing the first match throws
        /// if the player is missing.
        /// </summary>
        private static AudioSource MusicA => Sources("Music Source A")[0];
        private static AudioSource MusicB => Sources("Music Source B")[0];

        [Fact]
        public void DebugKeysButtonsAndResultsPlayTheirSounds()
        {
            StartAtMenu();
            // After these two keys, exactly one source plays the music clip and exactly one plays
            // the sound effect.
            Run("key m", "key s");
            Assert.Single(Playing("test_music"));
            var sfx = Assert.Single(Playing("test_sfx"));
            Assert.Equal("SFX", sfx.outputAudioMixerGroup.name);
            // The slowest pitch, 0.8, stretches the 0.5 s clip to 0.5 / 0.8 = 0.625 s, so 0.7 s is
            // past the end of any pitch in the range.
            Run("wait 0.7");
            Assert.False(sfx.gameObject.activeSelf); // back in the pool once the clip is over (0.5 s at pitch 0.8 to 1.2)

            // The play click's own sound is over after the 2 s wait, so the two clicks counted
            // below are the pause and resume clicks.
            Run("click PlayButton", "wait 2", "click PauseButton", "click ResumeButton");
            Assert.Equal(2, Playing("ui_click").Length);
            Assert.Equal(0.6f, Playing("ui_click")[0].volume, 3);
            // F1 and F2 play the victory and defeat sounds at their own volumes, 0.8 and 0.7.
            Run("key f1");
            Assert.Equal(0.8f, Assert.Single(Playing("victory")).volume, 3);
            Run("key f2");
            Assert.Equal(0.7f, Assert.Single(Playing("defeat")).volume, 3);
            Assert.Single(Playing("test_music")); // music goes on across scenes
        }

        [Fact]
        public void MusicCrossfadesOnUnscaledTimeAndStopFadesBothPlayersOut()
        {
            StartAtMenu();
            // With the time scale at zero, a fade driven by scaled time would never move, so every
            // volume change below proves the fade uses unscaled time.
            Time.timeScale = 0f;
            // The first track starts on player B and reaches full volume within the 1.1 s wait,
            // while A stays silent.
            Run("key m", "wait 1.1");
            Assert.Equal((true, 1f, false), (MusicB.isPlaying, MusicB.volume, MusicA.isPlaying));

            // Halfway through the crossfade to A, both players sound and neither is at an end
            // volume.
            Run("key m", "wait 0.5");
            Assert.True(MusicA.isPlaying && MusicB.isPlaying);
            Assert.InRange(MusicA.volume, 0.1f, 0.9f);
            Assert.InRange(MusicB.volume, 0.1f, 0.9f);
            // At 1.1 s in total the fade is over: A is at full volume, and B is stopped with its
            // clip cleared.
            Run("wait 0.6");
            Assert.Equal((1f, false, null), (MusicA.volume, MusicB.isPlaying, MusicB.clip));

            EventBus<PlayMusicEvent>.Raise(new PlayMusicEvent(null)); // ignored: A keeps playing, B stays next
            // This press starts B again while A plays, so the stop below has two players to fade.
            Run("key m", "wait 0.3");
            EventBus<StopMusicEvent>.Raise(new StopMusicEvent(0.5f));
            // The stop fade lasts 0.5 s, so both players still sound at 0.4 s and both are silent
            // at 0.6 s.
            Run("wait 0.4");
            Assert.True(MusicA.isPlaying && MusicB.isPlaying);
            Run("wait 0.2");
            Assert.False(MusicA.isPlaying || MusicB.isPlaying);
            Assert.Null(MusicA.clip);
        }

        [Fact]
        public void OneShotsBorrowPooledSourcesOnTheirGroupAndReturnThem()
        {
            StartAtMenu();
            var clip = (AudioClip)Scenes.Assets["test_sfx"];
            // A position is given, so the source is placed there and fully 3D, with spatialBlend
            // 1; the last argument, 0, leaves the pitch at 1.
            EventBus<PlaySFXEvent>.Raise(new PlaySFXEvent(clip, new Vector3(5, 0, 0), 2f, 0f));
            var sfx = Assert.Single(Playing("test_sfx"));
            Assert.Equal((1f, 1f, 5f), (sfx.pitch, sfx.spatialBlend, sfx.transform.position.x));
            EventBus<PlayAmbienceEvent>.Raise(new PlayAmbienceEvent(clip, volume: 0.3f));
            EventBus<PlayUISoundEvent>.Raise(new PlayUISoundEvent(clip, 0.4f));
            // Ambience and UI sounds take their own sources and run alongside the effect, giving
            // three players of the same clip.
            Assert.Equal(3, Playing("test_sfx").Length);
            Assert.Equal("Ambience", Sources("Ambience AudioSource")[0].outputAudioMixerGroup.name);
            Assert.Equal("UI", Sources("UI AudioSource")[0].outputAudioMixerGroup.name);

            Run("wait 0.6");
            Assert.Empty(Playing("test_sfx"));
            // A returned source is reset: it goes back to its parent's origin and loses its mixer
            // group.
            Assert.Equal((Vector3.zero, null), (sfx.transform.localPosition, sfx.outputAudioMixerGroup));
            Run("key s", "key s");
            // Two quick effects need two sources, but only one new one is made.
            Assert.Equal(2, Sources("SFX AudioSource").Length); // the pooled source is used again

            // This wait lets both of those effects end before the next one starts.
            Run("wait 0.7");
            // With no position and the last argument 0.5, the 0.5 s clip lasts 0.5 / 0.5 = 1 s, so
            // it still plays at 0.6 s.
            EventBus<PlaySFXEvent>.Raise(new PlaySFXEvent(clip, null, 1f, 0.5f));
            Run("wait 0.6");
            Assert.Single(Playing("test_sfx")); // at half pitch the clip lasts 1 s and is not cut off
        }

        [Fact]
        public void EachButtonClicksOnceAndDefeatSoundsOncePerLevel()
        {
            StartFight();
            // Buttons are registered a second time, yet each click still gives only one sound, so
            // registering again adds no second listener.
            Run("call UIButtonSoundManager.RefreshButtons", "click PauseButton", "click ResumeButton");
            Assert.Equal(2, Playing("ui_click").Length);

            // Two defeats give one sound, while each victory sounds every time.
            Run("key f2", "key f2", "key f1", "key f1");
            Assert.Single(Playing("defeat"));
            Assert.Equal(2, Playing("victory").Length);
            // A new level allows the defeat sound once more.
            EventBus<LevelStartedEvent>.Raise(new LevelStartedEvent(2));
            Run("key f2");
            Assert.Equal(2, Playing("defeat").Length);
        }
    }
}
