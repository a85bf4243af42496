using DG.Tweening;
using UnityEngine;

public class EndGamePanelAnimator : MonoBehaviour
{
    [SerializeField]
    private float _duration = 0.6f;
    [SerializeField]
    private CanvasGroup _mainGroup;
    [SerializeField]
    private Transform _windowCard;
    private Sequence _sequence;
    private void OnEnable()
    {
        if (_mainGroup == null || _windowCard == null)
        {
            Debug.LogWarning("EndGamePanelAnimator: serialized fields are not assigned.");
            return;
        }

        // Start hidden and collapsed so the first frame shows nothing before the tween runs.
        _mainGroup.alpha = 0f;
        _windowCard.localScale = Vector3.zero;

        // Input stays blocked until the OnComplete below, so buttons cannot be pressed
        // mid-animation.
        _mainGroup.interactable = false;
        _mainGroup.blocksRaycasts = false;

        // Re-enabling while a sequence is still running completes that old one first, so its
        // callback runs before the new start values apply.
        _sequence?.Kill(true);
        _sequence = DOTween.Sequence();
        // Unscaled time, so the panel still animates when timeScale is 0.
        _sequence.SetUpdate(true);

        _sequence.Append(_mainGroup.DOFade(1f, _duration));

        // Appended, not joined: the scale starts after the fade ends, so the total time is 2 ×
        // _duration, 1.2 s by default.
        _sequence.Append(_windowCard
            .DOScale(1f, _duration)
            .SetEase(Ease.OutBack));

        _sequence.OnComplete(() =>
        {
            _mainGroup.interactable = true;
            _mainGroup.blocksRaycasts = true;
            _sequence = null;
        });

    }

    private void OnDisable()
    {
        _sequence?.Kill(true);
        // No null check here, unlike OnEnable, so the fields must be assigned.
        _mainGroup.DOKill(true);
        _windowCard.DOKill(true);
    }
}
