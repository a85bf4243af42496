/*
 * Applies saved volume settings to an AudioMixer's exposed parameters a few frames after start.
 * Each configured entry names a mixer parameter, a PlayerPrefs key and a fallback value. The
 * stored value is read, converted from linear gain to decibels when _isLinearValue is set, written
 * to the mixer and logged.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Audio;

namespace Core.Audio
{
    [DisallowMultipleComponent]
    public sealed class AudioMixerBootstrapper : MonoBehaviour
    {
        [SerializeField] private AudioMixer _mixer;
        [SerializeField] private VolumeParameter[] _parameters;
        [Tooltip("Enable if saved values are linear (0-1 range). The script will convert them to decibels via Log10.")]
        [SerializeField] private bool _isLinearValue = true;

        [System.Serializable]
        private struct VolumeParameter
        {
            public string mixerExposedName;   // e.g. "MusicVolume"
            public string playerPrefsKey;     // e.g. "SavedMusicVol"
            /// <summary>
            /// Used when the key is absent. In linear mode it is a gain, not a decibel level.
            /// </summary>
            public float defaultValue;        // fallback
        }

        private void Start()
        {
            ApplyVolumesAsync().Forget();
        }

        private async UniTaskVoid ApplyVolumesAsync()
        {
            // Wait a few frames so other systems have a chance to load saved values.
            await UniTask.DelayFrame(5);

            if (_mixer == null)
            {
                Debug.LogWarning("[AudioMixerBootstrapper] AudioMixer reference is missing.");
                return;
            }

            foreach (var param in _parameters)
            {
                float savedValue = PlayerPrefs.GetFloat(param.playerPrefsKey, param.defaultValue);

                // Example: a saved 0.5 gives 20 × log10(0.5) ≈ -6.0 dB, 1 gives 0 dB, and anything
                // at or below 0.0001 becomes -80 dB.
                float mixerValueDb;
                if (_isLinearValue)
                {
                    // Convert linear 0-1 to decibels: dB = 20 * log10(linear)
                    // Handle 0 value as -80 dB (silence) to avoid -infinity.
                    mixerValueDb = (savedValue > 0.0001f) ? Mathf.Log10(savedValue) * 20f : -80f;
                }
                else
                {
                    mixerValueDb = savedValue; // assume already decibels
                }

                // SetFloat's bool result for an unknown exposed name is not checked, so the log
                // line appears either way.
                _mixer.SetFloat(param.mixerExposedName, mixerValueDb);
                Debug.Log($"[AudioMixerBootstrapper] " +
                    $"Applied '{param.mixerExposedName}' = {mixerValueDb:F1} dB " +
                    $"(saved value: {savedValue:F3}, key: '{param.playerPrefsKey}')");
            }
        }
    }
}
