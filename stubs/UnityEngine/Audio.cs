// Stand-in for Unity's audio (AudioClip, AudioSource, UnityEngine.Audio.AudioMixer/AudioMixerGroup), not Unity's code.
// No sound is made: a clip is a name and a length, a source "plays" for the clip's length (advanced by its own Update in
// real time, as audio ignores Time.timeScale), and a mixer keeps the values set on its exposed parameters.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private int _samples;
        private int _frequency;

        private AudioClip() { }

        /// <summary>Length in seconds: samples / frequency.</summary>
        public float length => (float)_samples / _frequency;

        /// <summary>A blank clip of lengthSamples samples at frequency Hz (the host's placeholder sounds).</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0) throw new ArgumentException("Length of created clip must be larger than 0");
            if (channels <= 0) throw new ArgumentException("Number of channels in created clip must be greater than 0");
            if (frequency <= 0) throw new ArgumentException("Frequency in created clip must be greater than 0");
            return new AudioClip { name = name, _samples = lengthSamples, _frequency = frequency };
        }
    }

    /// <summary>
    /// Plays its clip from the start on Play, for clip.length / |pitch| seconds of real time, then stops unless it loops.
    /// Disabling it stops it; enabling it with playOnAwake and a clip plays it.
    /// </summary>
    public sealed class AudioSource : Behaviour, IHostView
    {
        [SerializeField] private AudioClip _clip;
        [SerializeField] private AudioMixerGroup _outputAudioMixerGroup;
        [SerializeField] private bool _playOnAwake = true;
        [SerializeField] private bool _loop;
        [SerializeField] private float _volume = 1f;
        [SerializeField] private float _pitch = 1f;
        [SerializeField] private float _spatialBlend;
        [SerializeField] private bool _ignoreListenerPause;

        private bool _playing;
        private float _time;

        public AudioClip clip { get => _clip; set => _clip = value; }
        public AudioMixerGroup outputAudioMixerGroup { get => _outputAudioMixerGroup; set => _outputAudioMixerGroup = value; }
        public bool playOnAwake { get => _playOnAwake; set => _playOnAwake = value; }
        public bool loop { get => _loop; set => _loop = value; }
        public float volume { get => _volume; set => _volume = Mathf.Clamp01(value); }
        public float pitch { get => _pitch; set => _pitch = Mathf.Clamp(value, -3f, 3f); }
        public float spatialBlend { get => _spatialBlend; set => _spatialBlend = Mathf.Clamp01(value); }
        public bool ignoreListenerPause { get => _ignoreListenerPause; set => _ignoreListenerPause = value; }

        public bool isPlaying => _playing && isActiveAndEnabled;

        public void Play()
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            StartPlayback();
        }

        public void Stop()
        {
            _playing = false;
            _time = 0f;
        }

        private void StartPlayback()
        {
            if (_clip == null) return;
            _playing = true;
            _time = 0f;
        }

        private void OnEnable()
        {
            if (_playOnAwake) StartPlayback();
        }

        private void OnDisable() => Stop();

        private void Update()
        {
            if (!_playing) return;
            if (_clip == null) { Stop(); return; }

            _time += Time.unscaledDeltaTime * Mathf.Abs(_pitch);
            if (_time < _clip.length) return;

            if (_loop && _clip.length > 0f) _time %= _clip.length;
            else Stop();
        }

        string IHostView.HostView() =>
            isPlaying ? $"(playing \"{_clip.name}\" at volume {_volume:0.00}{(_loop ? ", looping" : "")})" : null;
    }
}

namespace UnityEngine.Audio
{
    /// <summary>A mixer asset: SetFloat keeps a value per exposed parameter name, GetFloat reads it back.</summary>
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> _values = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            _values[name] = value;
            return true;
        }

        /// <summary>False when the parameter was never set.</summary>
        public bool GetFloat(string name, out float value) => _values.TryGetValue(name, out value);
    }

    /// <summary>A mixer output a source routes to (the host names one per channel: Music, SFX, UI, Ambience).</summary>
    public class AudioMixerGroup : Object { }
}
