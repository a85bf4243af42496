using System.Collections.Generic;
using Core;
using Core.Audio;
using Core.Events;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Audio
{
    /// <summary>
    /// Attach this to every screen’s root GameObject (or a shared UI manager).
    /// Automatically wires every Button in its children to play the UI click sound on press.
    /// </summary>
    public class UIButtonSoundManager : MonoBehaviour
    {
        /// <summary>
        /// Checked both on Awake and inside each click handler, so a config assigned or cleared
        /// later is respected at click time.
        /// </summary>
        [SerializeField] private GameConfig _config;

        /// <summary>
        /// Keeps a button from getting a second click listener when RefreshButtons runs again.
        /// </summary>
        private readonly HashSet<Button> _registered = new();

        private void Awake()
        {
            RefreshButtons();
        }

        /// <summary>
        /// Call after any screen opens to pick up new buttons.
        /// </summary>
        public void RefreshButtons()
        {
            if (_config == null || _config.uiClickSound == null)
                return;

            // Passing true includes inactive children, so buttons on screens still hidden are
            // wired too.
            var buttons = GetComponentsInChildren<Button>(true);

            foreach (var btn in buttons)
            {
                if (btn == null || _registered.Contains(btn))
                    continue;

                if (btn.GetComponent<IgnoreButtonSound>() != null)
                    continue;

                // The listener is never removed; the set above is the only guard against duplicate
                // sounds.
                btn.onClick.AddListener(() =>
                {
                    if (_config != null && _config.uiClickSound != null)
                        EventBus<PlaySFXEvent>.Raise(new PlaySFXEvent(
                            _config.uiClickSound,
                            volume: _config.uiClickVolume
                        ));
                });

                _registered.Add(btn);
            }
        }
    }
}
