// Stand-in for Unity's UnityEngine.Video (VideoPlayer, VideoClip), not Unity's code. Nothing is decoded: a clip is a
// name and a length, and a player advances its time each frame on game time and raises loopPointReached at the end.
namespace UnityEngine.Video
{
    public sealed class VideoClip : Object
    {
        private double _length;

        private VideoClip() { }

        /// <summary>Length in seconds.</summary>
        public double length => _length;

        /// <summary>Host API (not Unity's, which imports clips as assets): a blank clip of the given length.</summary>
        public static VideoClip Create(string name, double length) => new VideoClip { name = name, _length = length };
    }

    /// <summary>
    /// Plays its clip from the start; when the time reaches the clip's length it stops and raises loopPointReached.
    /// Enabling it plays it; disabling it stops it.
    /// </summary>
    public sealed class VideoPlayer : Behaviour, IHostView
    {
        public delegate void EventHandler(VideoPlayer source);

        [SerializeField] private VideoClip _clip;

        private bool _playing;
        private double _time;

        public event EventHandler loopPointReached;

        public VideoClip clip { get => _clip; set => _clip = value; }
        public bool isPlaying => _playing && isActiveAndEnabled;

        public void Play()
        {
            if (_clip == null) return;
            if (!_playing) _time = 0.0;
            _playing = true;
        }

        private void Stop()
        {
            _playing = false;
            _time = 0.0;
        }

        private void OnEnable()
        {
            Play();
        }

        private void OnDisable() => Stop();

        private void Update()
        {
            if (!_playing) return;
            if (_clip == null) { Stop(); return; }

            _time += Time.deltaTime;
            if (_time < _clip.length) return;

            _playing = false;
            loopPointReached?.Invoke(this);
        }

        string IHostView.HostView() =>
            isPlaying ? $"(video \"{_clip.name}\" {_time:0.0}/{_clip.length:0.0}s)" : null;
    }
}
