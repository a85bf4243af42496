// Stand-in for Unity's ParticleSystem (main module, MinMaxCurve) and AnimationCurve/Keyframe, not Unity's code. No
// particles are simulated: a played system counts as playing, on game time, until its start delay, its duration and the
// longest start lifetime have passed (the last particle has died), or until Stop.
using System;

namespace UnityEngine
{
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }
    public enum ParticleSystemStopBehavior { StopEmitting = 1 }

    [Serializable]
    public struct Keyframe
    {
        [SerializeField] private float _value;

        public float value { get => _value; }
    }

    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] private Keyframe[] _keys;

        /// <summary>A copy of the keys, as in Unity; assign the array back to change them.</summary>
        public Keyframe[] keys { get => (Keyframe[])(_keys ?? new Keyframe[0]).Clone(); }
        public int length => _keys?.Length ?? 0;

        /// <summary>The highest key value (0 with no keys).</summary>
        internal float MaxKeyValue()
        {
            if (length == 0) return 0f;
            float max = float.MinValue;
            foreach (var key in _keys) max = Mathf.Max(max, key.value);
            return max;
        }
    }

    public sealed partial class ParticleSystem
    {
        /// <summary>A value given as a constant, a range of two constants, a curve or a range of two curves.</summary>
        [Serializable]
        public struct MinMaxCurve
        {
            [SerializeField] private ParticleSystemCurveMode _mode;
            [SerializeField] private float _curveMultiplier;
            [SerializeField] private AnimationCurve _curveMin;
            [SerializeField] private AnimationCurve _curveMax;
            [SerializeField] private float _constantMax;

            public MinMaxCurve(float constant) : this()
            {
                _mode = ParticleSystemCurveMode.Constant;
                _constantMax = constant;
            }

            public MinMaxCurve(float min, float max) : this()
            {
                _mode = ParticleSystemCurveMode.TwoConstants;
                _constantMax = max;
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);

            public ParticleSystemCurveMode mode { get => _mode; }
            /// <summary>The single constant; shares its storage with constantMax, as in Unity.</summary>
            public float constant { get => _constantMax; }
            public float constantMax { get => _constantMax; }
            /// <summary>The single curve; shares its storage with curveMax, as in Unity.</summary>
            public AnimationCurve curve { get => _curveMax; }
            public AnimationCurve curveMin { get => _curveMin; }
            public AnimationCurve curveMax { get => _curveMax; }
            public float curveMultiplier { get => _curveMultiplier; }

            /// <summary>The largest value the curve can give (curves by their highest key).</summary>
            internal float Max => _mode switch
            {
                ParticleSystemCurveMode.Curve => (_curveMax?.MaxKeyValue() ?? 0f) * _curveMultiplier,
                ParticleSystemCurveMode.TwoCurves =>
                    Mathf.Max(_curveMin?.MaxKeyValue() ?? 0f, _curveMax?.MaxKeyValue() ?? 0f) * _curveMultiplier,
                _ => _constantMax,
            };
        }

        /// <summary>The main module: a view on the system's settings, so setting its properties changes the system.</summary>
        public struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system) => _system = system;

            public float duration { get => _system._duration; set => _system._duration = value; }
            public MinMaxCurve startDelay { get => _system._startDelay; set => _system._startDelay = value; }
            public MinMaxCurve startLifetime { get => _system._startLifetime; set => _system._startLifetime = value; }
        }
    }

    public sealed partial class ParticleSystem : Component, IHostView
    {
        [SerializeField] private float _duration = 5f;
        [SerializeField] private MinMaxCurve _startDelay = 0f;
        [SerializeField] private MinMaxCurve _startLifetime = 5f;

        private bool _playing;
        private float _time;

        public MainModule main => new MainModule(this);

        public bool isPlaying => _playing && gameObject.activeInHierarchy;

        /// <summary>Starts the system (and its children's) from the beginning; a system already playing goes on.</summary>
        public void Play(bool withChildren = true)
        {
            foreach (var system in Affected(withChildren))
            {
                if (system._playing) continue;
                system._playing = true;
                system._time = 0f;
            }
        }

        /// <summary>Stops emitting; the system no longer counts as playing.</summary>
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (var system in Affected(withChildren)) system._playing = false;
        }

        private ParticleSystem[] Affected(bool withChildren) =>
            withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        private void Update()
        {
            if (!_playing) return;
            _time += Time.deltaTime;
            if (_time >= _startDelay.Max + _duration + _startLifetime.Max) _playing = false;
        }

        private void OnDisable() => _playing = false;

        string IHostView.HostView() => isPlaying ? $"(particles playing, {_time:0.00}s)" : null;
    }
}
