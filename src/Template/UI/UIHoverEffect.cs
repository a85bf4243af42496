using UnityEngine;
using UnityEngine.UI;

namespace Template.UI
{
    /// <summary>
    /// Simple UI hover effect that changes the color of an Image component.
    /// </summary>
    public class UIHoverEffect : MonoBehaviour
    {
        [Header("Target")]
        [SerializeField]
        [Tooltip("The Image component whose color will change on hover")]
        private Image _targetImage;

        [Header("Colors")]
        [SerializeField]
        [Tooltip("Color when pointer is not over the element")]
        private Color _normalColor = new Color(1f, 1f, 1f, 0.1f);

        [SerializeField]
        [Tooltip("Color when pointer is over the element")]
        private Color _hoverColor = new Color(1f, 1f, 1f, 0.3f);

        /// <summary>
        /// Runs before any SetHoverState or SetNormalState from pointer events, so the element
        /// starts in the normal colour even if the Image was authored with another colour.
        /// </summary>
        private void Awake()
        {
            // Auto-find Image if not assigned
            if (_targetImage == null)
            {
                // Only looks on this GameObject; if no Image is here either, both state methods
                // silently do nothing.
                _targetImage = GetComponent<Image>();
            }

            // Set initial color
            SetNormalState();
        }

        /// <summary>
        /// Applies the hover color.
        /// </summary>
        public void SetHoverState()
        {
            if (_targetImage != null)
            {
                _targetImage.color = _hoverColor;
            }
        }

        /// <summary>
        /// Applies the normal color.
        /// </summary>
        public void SetNormalState()
        {
            // A missing Image is tolerated so the component can sit on objects without one.
            if (_targetImage != null)
            {
                _targetImage.color = _normalColor;
            }
        }
    }
}
