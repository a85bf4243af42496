/*
 * Shows one draft trait card: an icon, a localized name and description, and a select button that
 * passes the card's trait to a callback. Setup must be called first. It stores the trait and
 * callback, sets the localization keys, and leaves the card scaled to 0.8 and transparent so
 * PlayAppearAnimation can bring it in. OnHover scales the card with a tween that replaces any
 * earlier hover tween.
 */
using Core;
using DG.Tweening;
using Gameplay.Genome;
using UI.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class TraitCardUI : MonoBehaviour
    {
        [Header("References")]
        [SerializeField] private Image _iconImage;
        [SerializeField] private LocalizedText _nameText;
        [SerializeField] private LocalizedText _descText;
        [SerializeField] private Button _selectButton;
        [SerializeField] private CanvasGroup _canvasGroup;

        private GeneTraitSO _trait;
        private System.Action<GeneTraitSO> _onSelected;
        private Tween _hoverTween;

        public void Setup(GeneTraitSO trait, System.Action<GeneTraitSO> onSelected)
        {
            _trait = trait;
            _onSelected = onSelected;

            if (_iconImage != null)
            {
                _iconImage.sprite = trait.TraitIcon;
                // The icon image is disabled when the trait has no icon, so no empty image is
                // drawn.
                _iconImage.enabled = trait.TraitIcon != null;
            }

            // LocalizedText builds the translation automatically on start/refresh.
            // We assign the keys dynamically from the ScriptableObject.
            _nameText.LocalizationKey = trait.DisplayNameKey;
            _descText.LocalizationKey = trait.DescriptionKey;

            // Listeners are cleared first, so calling Setup again on the same card leaves one
            // select callback, not several.
            _selectButton.onClick.RemoveAllListeners();
            _selectButton.onClick.AddListener(() =>
            {
                _onSelected?.Invoke(_trait);
            });

            // Setup initial hidden state
            transform.localScale = Vector3.one * 0.8f;
            if (_canvasGroup != null)
                _canvasGroup.alpha = 0f;
        }

        public void PlayAppearAnimation(float delay)
        {
            Sequence seq = DOTween.Sequence();
            seq.AppendInterval(delay);
            // Scaling starts after the delay and runs 0.5 s, and the joined fade starts at the
            // same moment and lasts 0.4 s. With a 0.3 s delay, scaling spans 0.3 to 0.8 s and the
            // fade ends at 0.7 s.
            seq.Append(transform.DOScale(1f, 0.5f).SetEase(Ease.OutBack));

            if (_canvasGroup != null)
            {
                seq.Join(_canvasGroup.DOFade(1f, 0.4f));
            }
        }

        public void OnHover(bool isHover)
        {
            // Killing the previous hover tween keeps an enter tween and an exit tween from
            // fighting over the scale.
            _hoverTween?.Kill();
            _hoverTween = transform.DOScale(isHover ? 1.05f : 1f, 0.2f).SetEase(Ease.OutQuad);
        }

        private void OnDisable()
        {
            // The hover tween is stopped so it does not keep changing the scale of a disabled
            // card.
            _hoverTween?.Kill();
        }
    }
}
