/*
 * Plays music, sound effects, UI sounds and ambience in response to events on a generic event bus,
 * and keeps one instance alive across scene loads. Awake builds two looping music sources and
 * three object pools, OnEnable binds the handlers, and OnDisable disposes the bindings. Music
 * alternates between the two sources, with _isAActive marking the current one, and crossfades with
 * DOTween fades that ignore the time scale. Each one-shot sound borrows a pooled source, sets it
 * up, waits the clip's length asynchronously and returns the source to its pool, which clears it
 * and deactivates it.
 */
using Core.Events;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Pool;

namespace Core.Audio
{
    [DisallowMultipleComponent]
    public sealed class AudioManager : MonoBehaviour
    {
        [Header("Mixer Groups")]
        [SerializeField] private AudioMixerGroup _musicGroup;
        [SerializeField] private AudioMixerGroup _sfxGroup;
        [SerializeField] private AudioMixerGroup _uiGroup;
        [SerializeField] private AudioMixerGroup _ambienceGroup;

        [Header("Pool Settings")]
        [SerializeField] private int _poolDefaultCapacity = 8;
        [SerializeField] private int _poolMaxSize = 32;

        private AudioSource _musicSourceA;
        private AudioSource _musicSourceB;
        /// <summary>
        /// True while source A holds the current track. HandlePlayMusic flips it before fading, so
        /// the source that receives the new track becomes the current one.
        /// </summary>
        private bool _isAActive;

        private ObjectPool<AudioSource> _sfxPool;
        private ObjectPool<AudioSource> _uiPool;
        private ObjectPool<AudioSource> _ambiencePool;

        private IEventBinding _playMusicBinding;
        private IEventBinding _stopMusicBinding;
        private IEventBinding _playSfxBinding;
        private IEventBinding _playUiBinding;
        private IEventBinding _playAmbienceBinding;

        public static AudioManager Instance { get; private set; }

        private void Awake()
        {
            // A second manager, such as one in a later-loaded scene, destroys its own GameObject
            // and returns before building any sources, so Instance stays with the first one.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            DontDestroyOnLoad(gameObject);

            InitializeMusicSources();
            InitializePools();
        }

        private void OnEnable()
        {
            // Binding here and disposing in OnDisable means a disabled manager ignores all audio
            // events.
            _playMusicBinding = EventBus<PlayMusicEvent>.Bind(HandlePlayMusic);
            _stopMusicBinding = EventBus<StopMusicEvent>.Bind(HandleStopMusic);
            _playSfxBinding = EventBus<PlaySFXEvent>.Bind(HandlePlaySfx);
            _playUiBinding = EventBus<PlayUISoundEvent>.Bind(HandlePlayUi);
            _playAmbienceBinding = EventBus<PlayAmbienceEvent>.Bind(HandlePlayAmbience);
        }

        private void OnDisable()
        {
            _playMusicBinding?.Dispose();
            _stopMusicBinding?.Dispose();
            _playSfxBinding?.Dispose();
            _playUiBinding?.Dispose();
            _playAmbienceBinding?.Dispose();
        }

        private void InitializeMusicSources()
        {
            _musicSourceA = CreateMusicSource("Music Source A");
            _musicSourceB = CreateMusicSource("Music Source B");
            _isAActive = true;
        }

        private AudioSource CreateMusicSource(string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(transform);
            var src = go.AddComponent<AudioSource>();
            src.playOnAwake = false;
            src.loop = true;
            src.outputAudioMixerGroup = _musicGroup;
            return src;
        }

        private void InitializePools()
        {
            // The false argument turns off the pool's check for a source being released twice.
            _sfxPool = new ObjectPool<AudioSource>(
                CreateSfxSource, OnGetFromPool, OnReleaseToPool, OnDestroyPooled,
                false, _poolDefaultCapacity, _poolMaxSize);

            _uiPool = new ObjectPool<AudioSource>(
                CreateUiSource, OnGetFromPool, OnReleaseToPool, OnDestroyPooled,
                false, _poolDefaultCapacity, _poolMaxSize);

            _ambiencePool = new ObjectPool<AudioSource>(
                CreateAmbienceSource, OnGetFromPool, OnReleaseToPool, OnDestroyPooled,
                false, _poolDefaultCapacity, _poolMaxSize);
        }

        private AudioSource CreateSfxSource()
        {
            var go = new GameObject("SFX AudioSource");
            go.transform.SetParent(transform);
            var src = go.AddComponent<AudioSource>();
            src.playOnAwake = false;
            src.loop = false;
            src.ignoreListenerPause = true;
            src.outputAudioMixerGroup = _sfxGroup;
            return src;
        }

        private AudioSource CreateUiSource()
        {
            var go = new GameObject("UI AudioSource");
            go.transform.SetParent(transform);
            var src = go.AddComponent<AudioSource>();
            src.playOnAwake = false;
            src.loop = false;
            src.spatialBlend = 0f;
            src.ignoreListenerPause = true;
            src.outputAudioMixerGroup = _uiGroup;
            return src;
        }

        private AudioSource CreateAmbienceSource()
        {
            var go = new GameObject("Ambience AudioSource");
            go.transform.SetParent(transform);
            var src = go.AddComponent<AudioSource>();
            src.playOnAwake = false;
            src.loop = false;
            src.ignoreListenerPause = true;
            src.outputAudioMixerGroup = _ambienceGroup;
            return src;
        }

        /// <summary>
        /// Runs on every Get, for new and reused sources alike. It sets ignoreListenerPause again
        /// so pooled sounds keep playing while AudioListener.pause is set.
        /// </summary>
        private void OnGetFromPool(AudioSource source)
        {
            if (source != null)
            {
                source.ignoreListenerPause = true;
                source.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Clears the per-play state so a reused source starts empty. The play methods set the
        /// group, clip, volume, pitch and position again after each Get.
        /// </summary>
        private void OnReleaseToPool(AudioSource source)
        {
            if (source == null) return;
            source.Stop();
            source.clip = null;
            source.outputAudioMixerGroup = null;
            source.transform.localPosition = Vector3.zero;
            source.gameObject.SetActive(false);
        }

        private void OnDestroyPooled(AudioSource source)
        {
            if (source != null)
                Destroy(source.gameObject);
        }

        // --- Crossfading ---

        private void HandlePlayMusic(PlayMusicEvent evt)
        {
            // A null clip is ignored without swapping sources, so the current track keeps playing.
            if (evt.Clip == null) return;

            // Example: with _isAActive true, B takes the new clip and A fades out, and the flag
            // becomes false, so the next play or stop treats B as current.
            var incoming = _isAActive ? _musicSourceB : _musicSourceA;
            var current = _isAActive ? _musicSourceA : _musicSourceB;
            _isAActive = !_isAActive;

            float fadeDuration = Mathf.Max(0f, evt.FadeDuration);
            // Killing both sources' tweens also cancels a pending fade-out on incoming, whose
            // OnComplete would otherwise stop the source and clear the clip assigned just below.
            // DOKill does not run OnComplete.
            incoming.DOKill();
            current.DOKill();

            incoming.clip = evt.Clip;
            incoming.outputAudioMixerGroup = _musicGroup;
            incoming.volume = 0f;
            incoming.Play();

            // Volume is clamped to AudioSource's 0–1 range, and the fade rises from the 0 set
            // above.
            float targetVol = Mathf.Clamp01(evt.Volume);
            incoming.DOFade(targetVol, fadeDuration).SetUpdate(true);

            // The outgoing source is faded only if it is playing or still has volume. Once the
            // fade completes, it stops and drops its clip.
            if (current.isPlaying || current.volume > 0f)
            {
                current.DOFade(0f, fadeDuration).SetUpdate(true).OnComplete(() =>
                {
                    current.Stop();
                    current.clip = null;
                });
            }
        }

        /// <summary>
        /// Fades both sources, because killing their tweens can leave a crossfade half done with
        /// both still audible. _isAActive is left unchanged, so the next play starts on the other
        /// source.
        /// </summary>
        private void HandleStopMusic(StopMusicEvent evt)
        {
            float fadeDuration = Mathf.Max(0f, evt.FadeDuration);
            var current = _isAActive ? _musicSourceA : _musicSourceB;
            var other = _isAActive ? _musicSourceB : _musicSourceA;

            current.DOKill();
            other.DOKill();

            if (current.isPlaying || current.volume > 0f)
            {
                current.DOFade(0f, fadeDuration).SetUpdate(true).OnComplete(() =>
                {
                    current.Stop();
                    current.clip = null;
                });
            }

            if (other.isPlaying || other.volume > 0f)
            {
                other.DOFade(0f, fadeDuration).SetUpdate(true).OnComplete(() =>
                {
                    other.Stop();
                    other.clip = null;
                });
            }
        }

        // --- One-Shot Sounds ---

        private void HandlePlaySfx(PlaySFXEvent evt) => PlaySfxAsync(evt).Forget();
        /// <summary>
        /// The bus gets void handlers that start the async play with Forget, so an exception inside
        /// goes to UniTask's unhandled-exception handling rather than to the publisher.
        /// </summary>
        private void HandlePlayAmbience(PlayAmbienceEvent evt) => PlayAmbienceAsync(evt).Forget();

        private async UniTask PlaySfxAsync(PlaySFXEvent evt)
        {
            // Returning before Get leaves the pool untouched when there is no clip.
            if (evt.Clip == null) return;
            var source = _sfxPool.Get();
            try
            {
                // A group given in the event overrides the default SFX group for this play only,
                // because release sets the group to null.
                source.outputAudioMixerGroup = evt.Group != null ? evt.Group : _sfxGroup;
                source.clip = evt.Clip;
                source.volume = Mathf.Max(0f, evt.Volume);
                // A pitch near zero falls back to 1 so the wait below does not divide by zero. A
                // negative pitch is kept, and its absolute value sets the wait.
                source.pitch = Mathf.Approximately(evt.Pitch, 0f) ? 1f : evt.Pitch;

                // Positioned sounds play fully 3D at the given world point, and the rest play 2D
                // at the manager's own position.
                if (evt.Position.HasValue)
                {
                    source.spatialBlend = 1f;
                    source.transform.position = evt.Position.Value;
                }
                else
                {
                    source.spatialBlend = 0f;
                    source.transform.localPosition = Vector3.zero;
                }

                source.Play();

                // Destroying the manager cancels the wait. The exception is caught here so it does
                // not surface through Forget, and the finally still releases the source.
                try
                {
                    // The wait is the clip length at the source's pitch in unscaled time, so a slowed
                    // sound is not cut off before its audible end.
                    await UniTask.Delay(
                        System.TimeSpan.FromSeconds(evt.Clip.length / Mathf.Abs(source.pitch)),
                        DelayType.UnscaledDeltaTime,
                        cancellationToken: this.GetCancellationTokenOnDestroy()
                    );
                }
                catch (System.OperationCanceledException) { }
            }
            finally
            {
                // Because the release is in finally, the source returns to the pool even when
                // setup throws.
                _sfxPool.Release(source);
            }
        }

        private async UniTask PlayAmbienceAsync(PlayAmbienceEvent evt)
        {
            if (evt.Clip == null) return;
            var source = _ambiencePool.Get();
            try
            {
                source.outputAudioMixerGroup = evt.Group != null ? evt.Group : _ambienceGroup;
                source.clip = evt.Clip;
                source.volume = Mathf.Max(0f, evt.Volume);
                source.pitch = Mathf.Approximately(evt.Pitch, 0f) ? 1f : evt.Pitch;
                // Looping is forced off because the source is released after a single clip length.
                source.loop = false;

                if (evt.Position.HasValue)
                {
                    source.spatialBlend = 1f;
                    source.transform.position = evt.Position.Value;
                }
                else
                {
                    source.spatialBlend = 0f;
                    source.transform.localPosition = Vector3.zero;
                }

                source.Play();

                try
                {
                    // Timed like the SFX path. For example, a 3 s clip at pitch 1.5 holds the
                    // source for 2 s.
                    await UniTask.Delay(
                        System.TimeSpan.FromSeconds(evt.Clip.length / Mathf.Abs(source.pitch)),
                        DelayType.UnscaledDeltaTime,
                        cancellationToken: this.GetCancellationTokenOnDestroy()
                    );
                }
                catch (System.OperationCanceledException) { }
            }
            finally
            {
                _ambiencePool.Release(source);
            }
        }

        private void HandlePlayUi(PlayUISoundEvent evt) => PlayUiAsync(evt).Forget();

        /// <summary>
        /// UI sounds always use the UI group, 2D playback and pitch 1, so the wait is just the clip
        /// length, and the event cannot redirect them to another group.
        /// </summary>
        private async UniTask PlayUiAsync(PlayUISoundEvent evt)
        {
            if (evt.Clip == null) return;
            var source = _uiPool.Get();
            try
            {
                source.ignoreListenerPause = true;
                source.outputAudioMixerGroup = _uiGroup;
                source.clip = evt.Clip;
                source.volume = Mathf.Max(0f, evt.Volume);
                source.pitch = 1f;
                source.spatialBlend = 0f;
                source.transform.localPosition = Vector3.zero;
                source.Play();

                try
                {
                    await UniTask.Delay(
                        System.TimeSpan.FromSeconds(evt.Clip.length),
                        DelayType.UnscaledDeltaTime,
                        cancellationToken: this.GetCancellationTokenOnDestroy()
                    );
                }
                catch (System.OperationCanceledException) { }
            }
            finally
            {
                _uiPool.Release(source);
            }
        }
    }
}
