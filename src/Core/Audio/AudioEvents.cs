/*
 * Immutable event payloads that describe audio requests: one-shot effects, ambience loops, music
 * start and stop, and UI sounds. Each struct only stores the values given to its constructor and
 * checks none of them, so a null clip or a negative volume passes through unchanged. Optional
 * arguments default volume and pitch to 1, fade durations to 1, and position and mixer group to
 * null. What a receiver does with these values is up to it.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace Core.Audio
{
    /// <summary>Plays a one-shot 2D or 3D sound effect.</summary>
    public readonly struct PlaySFXEvent
    {
        /// <summary>
        /// Only clip is required. A call such as new PlaySFXEvent(clip) yields volume 1, pitch 1,
        /// no position and no mixer group.
        /// </summary>
        public PlaySFXEvent(
            AudioClip clip,
            Vector3? position = null,
            float volume = 1f,
            float pitch = 1f,
            AudioMixerGroup group = null)
        {
            Clip = clip;
            Position = position;
            Volume = volume;
            Pitch = pitch;
            Group = group;
        }

        public AudioClip Clip { get; }
        /// <summary>
        /// Nullable so that "no position" can be told apart from a real world position at the
        /// origin.
        /// </summary>
        public Vector3? Position { get; }
        public float Volume { get; }
        public float Pitch { get; }
        public AudioMixerGroup Group { get; }
    }

    /// <summary>Plays an ambience loop at a 3D position or 2D global level.</summary>
    public readonly struct PlayAmbienceEvent
    {
        /// <summary>
        /// Takes the same arguments and defaults as PlaySFXEvent. The struct type alone marks the
        /// request as a loop rather than a one-shot.
        /// </summary>
        public PlayAmbienceEvent(
            AudioClip clip,
            Vector3? position = null,
            float volume = 1f,
            float pitch = 1f,
            AudioMixerGroup group = null)
        {
            Clip = clip;
            Position = position;
            Volume = volume;
            Pitch = pitch;
            Group = group;
        }

        public AudioClip Clip { get; }
        public Vector3? Position { get; }
        public float Volume { get; }
        public float Pitch { get; }
        public AudioMixerGroup Group { get; }
    }

    /// <summary>Starts music playback, crossfading from any currently playing track.</summary>
    public readonly struct PlayMusicEvent
    {
        /// <summary>
        /// A public readonly field, unlike the other members, which are get-only properties. It is
        /// read the same way and is fixed once the constructor has run.
        /// </summary>
        public readonly float Volume;
        public PlayMusicEvent(AudioClip clip, float fadeDuration = 1f, float volume = 1f)
        {
            Clip = clip;
            FadeDuration = fadeDuration;
            Volume = volume;
        }

        public AudioClip Clip { get; }
        public float FadeDuration { get; }
    }

    /// <summary>Stops the currently playing music track with a fade-out.</summary>
    public readonly struct StopMusicEvent
    {
        /// <summary>
        /// With no argument the fade lasts 1, the same default that PlayMusicEvent uses.
        /// </summary>
        public StopMusicEvent(float fadeDuration = 1f) => FadeDuration = fadeDuration;
        public float FadeDuration { get; }
    }

    /// <summary>Plays a one-shot UI 2D sound effect.</summary>
    public readonly struct PlayUISoundEvent
    {
        /// <summary>
        /// Carries no position, pitch or mixer group, only the clip and its volume.
        /// </summary>
        public PlayUISoundEvent(AudioClip clip, float volume = 1f)
        {
            Clip = clip;
            Volume = volume;
        }

        public AudioClip Clip { get; }
        public float Volume { get; }
    }
}
