/*
 * Sets mixer volumes from PlayerPrefs ten frames after start, pairing exposed parameter names with
 * keys by index. Stored values are treated as linear gain and converted to decibels, with 0.75
 * used when a key is absent.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Audio;

namespace Core.Audio
{
    public class GlobalAudioInitializer : MonoBehaviour
    {
        [SerializeField] private AudioMixer _mixer;
        [SerializeField] private string[] _exposedParameterNames;
        [SerializeField] private string[] _playerPrefsKeys;

        private async UniTaskVoid Start()
        {
            // Wait so Saving/Loading systems have time to finish loading preferences
            await UniTask.DelayFrame(10);

            if (_mixer == null)
            {
                Debug.LogWarning("[AudioInit] AudioMixer is null.");
                return;
            }

            // Only pairs present in both arrays are applied, and a null array counts as empty. For
            // example, three names and two keys set two parameters and then trigger the warning
            // below.
            int count = Mathf.Min(_exposedParameterNames?.Length ?? 0, _playerPrefsKeys?.Length ?? 0);
            for (int i = 0; i < count; i++)
            {
                string exposedName = _exposedParameterNames[i];
                float saved = PlayerPrefs.GetFloat(_playerPrefsKeys[i], 0.75f);
                // The 0.75 default gives about -2.5 dB, while zero or a negative value gives -80
                // dB instead of negative infinity.
                float db = saved > 0f ? Mathf.Log10(saved) * 20f : -80f;
                _mixer.SetFloat(exposedName, db);
                Debug.Log($"[AudioInit] Set {exposedName} to {db}dB");
            }

            if ((_exposedParameterNames?.Length ?? 0) != (_playerPrefsKeys?.Length ?? 0))
            {
                Debug.LogWarning("[AudioInit] _exposedParameterNames and _playerPrefsKeys lengths differ.");
            }
        }
    }
}
