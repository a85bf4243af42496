using Core.Audio;
using Core.Events;
using UnityEngine;
using UnityEngine.InputSystem;

public class AudioDebugger : MonoBehaviour
{
    public AudioClip TestSFX;
    public AudioClip TestMusic;

    void Update()
    {
        Keyboard kb = Keyboard.current;
        // Keyboard.current is null when no keyboard is present, so the test keys are skipped.
        if (kb == null) return;

        // Press 'S' for SFX
        if (kb.sKey.wasPressedThisFrame)
        {
            Debug.Log("Playing SFX");
            // Random pitch between 0.8 and 1.2 makes repeated presses audibly different.
            var pitch = Random.Range(0.8f, 1.2f);
            // A null TestSFX is still raised; the listener decides how to handle it.
            Core.Events.EventBus<PlaySFXEvent>.Raise(new PlaySFXEvent(TestSFX, null, 1f, pitch));
        }

        // Press 'M' for Music
        if (kb.mKey.wasPressedThisFrame)
        {
            Debug.Log("Playing Music");
            Core.Events.EventBus<PlayMusicEvent>.Raise(new PlayMusicEvent(TestMusic));
        }
    }
}
