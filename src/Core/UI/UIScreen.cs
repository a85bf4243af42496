using System;
using UnityEngine;

namespace Core.UI
{
    /// <summary>
    /// A screen stacked by UIManager. Shows and hides through its CanvasGroup and its object's active
    /// state; a closed screen is inactive.
    /// </summary>
    public class UIScreen : MonoBehaviour
    {
        [SerializeField] private CanvasGroup _canvasGroup;

        private UIManager _manager;

        public bool IsInitialized { get; private set; }
        public bool IsOpen { get; private set; }

        /// <summary>Raised when a Close has ended.</summary>
        public event Action onCloseComplete;

        /// <summary>
        /// Called once by the manager; the screen starts closed.
        /// </summary>
        public void Setup(UIManager manager)
        {
            _manager = manager;
            if (_canvasGroup == null) _canvasGroup = GetComponent<CanvasGroup>();
            IsInitialized = true;
            IsOpen = false;
            SetVisible(false);
        }

        public void Open()
        {
            IsOpen = true;
            SetVisible(true);
            SetInteractable(true);
            Debug.Log($"[UIScreen] Opened {name}");
        }

        public void Close()
        {
            IsOpen = false;
            SetVisible(false);
            Debug.Log($"[UIScreen] Closed {name}");
            onCloseComplete?.Invoke();
        }

        /// <summary>Hides the screen under another one; it stays open in the stack.</summary>
        public void HideTemporarily()
        {
            SetVisible(false);
        }

        public void ShowFromHidden()
        {
            SetVisible(true);
        }

        public void SetInteractable(bool interactable)
        {
            if (_canvasGroup == null) return;
            _canvasGroup.interactable = interactable;
            _canvasGroup.blocksRaycasts = interactable;
        }

        /// <summary>Closes the top screen through the manager.</summary>
        public virtual void OnBackPressed()
        {
            if (_manager != null) _manager.CloseLast();
        }

        private void SetVisible(bool visible)
        {
            if (_canvasGroup != null) _canvasGroup.alpha = visible ? 1f : 0f;
            gameObject.SetActive(visible);
        }
    }
}
