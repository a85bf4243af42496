/*
 * Shows one card in the hand and turns pointer input into play requests. Setup stores the card
 * data and fills the name, cost, value and art. The name and value texts are refreshed again on
 * enable, on language change and, while bound, on combo change. Hovering raises hover events,
 * lifts the visuals above the hand through a canvas sort override and tweens, and for
 * single-target cards marks the weakest enemy with a kill preview; exit undoes all of this. A
 * click on a hovered card checks energy, raises CardPlayedEvent and schedules destruction. A
 * matching CardPlayFailedEvent cancels that destruction and restores the card to its saved parent
 * and index.
 */
#nullable disable
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;
using DG.Tweening;

// Alias to disambiguate CardData type from namespace
using CardDataModel = Gameplay.Cards.CardData;

// Alias for HandUIController to avoid namespace conflict
using UIHandController = UI.Combat.HandUIController;
using Core.Events;
using Core.Localization;
using Gameplay.Combat;
using UnityEngine.UI;

namespace Gameplay.Cards
{
    /// <summary>
    /// UI компонент карты в руке. Attach к Card prefab.
    /// Показывает данные карты и обрабатывает hover.
    /// </summary>
    public class CardUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        [Header("Texts")]
        [SerializeField] private TextMeshProUGUI _nameText;
        [SerializeField] private TextMeshProUGUI _descriptionText;
        [SerializeField] private TextMeshProUGUI _costText;
        [SerializeField] private TextMeshProUGUI _valueText;

        [Header("Visuals")]
        [SerializeField] private Image _artImage;
        /// <summary>
        /// All tweens animate this transform. Awake falls back to the card's own RectTransform when
        /// it is unset, and SetFanAngle checks for that case.
        /// </summary>
        [SerializeField] private RectTransform _visualsRoot;

        [Header("Card Type")]
        /// <summary> Если false — карта не реагирует на hover и клик. </summary>
        public bool isCombatCard = true;
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private Canvas _canvas;

        /// <summary>
        /// While hovered, the card's canvas draws at sort order 50. Its visuals scale to 1.2 and
        /// rise 150 units over 0.2 seconds.
        /// </summary>
        private const int SortOrderHover = 50;
        private const float HoverScale = 1.2f;
        private const float HoverDuration = 0.2f;
        private const float HoverYOffset = 150f;

        private CardDataModel _data;
        private Transform _originalParent;
        private int _originalSiblingIndex;
        private bool _isHovered;
        /// <summary>
        /// Set by TryPlayCard and cleared only by a matching play failure. While set it blocks
        /// clicks and repeated plays, and it decides whether the delayed destroy goes ahead.
        /// </summary>
        private bool _awaitingPlayResult;
        private Tween _pendingDestroyTween;
        /// <summary>
        /// The Z rotation given by the hand layout. The visuals return to it on unhover and when
        /// the card comes back to the hand.
        /// </summary>
        private float _fanAngleZ;
        private RectTransform _rectTransform;

        private IEventBinding<CardPlayFailedEvent> _cardPlayFailedBinding;
        private IEventBinding<LanguageChangedEvent> _languageChangedBinding;
        private IEventBinding<ComboChangedEvent> _comboChangedBinding;
        /// <summary>
        /// The enemy currently marked by the hover preview. It is unmarked on pointer exit, disable
        /// and destroy.
        /// </summary>
        private EnemyEntity _previewTarget;

        private void Awake()
        {
            // The null checks below use Unity's overloaded equality, so fields left empty in the
            // inspector are filled from components on this object.
            _rectTransform = GetComponent<RectTransform>();
            if (_visualsRoot == null) _visualsRoot = _rectTransform;
            if (_canvasGroup == null) _canvasGroup = GetComponent<CanvasGroup>();
            if (_canvas == null) _canvas = GetComponent<Canvas>();
        }

        private void OnEnable()
        {
            // Bindings are made on every enable and released in OnDisable, so repeated enable and
            // disable cycles do not stack subscriptions.
            _cardPlayFailedBinding = EventBus<CardPlayFailedEvent>.Bind(OnPlayFailed);
            _languageChangedBinding = EventBus<LanguageChangedEvent>.Bind(OnLanguageChanged);
            _comboChangedBinding = EventBus<ComboChangedEvent>.Bind(OnComboChanged);
            
            // Picks up language or combo changes that happened while the card was disabled. Before
            // Setup both calls return at once because _data is null.
            RefreshLocalizedTexts();
            RefreshDynamicValues();
        }

        private void OnDisable()
        {
            _cardPlayFailedBinding?.Unbind();
            _languageChangedBinding?.Unbind();
            UnbindComboBinding();
            _pendingDestroyTween?.Kill();
            ClearPreview();
        }

        /// <summary>
        /// Инициализация карты данными
        /// </summary>
        public void Setup(CardDataModel data)
        {
            _data = data;

            RefreshLocalizedTexts();

            if (_costText)
                _costText.text = data.energyCost.ToString();

            RefreshDynamicValues();
            
            if (_artImage)
                _artImage.sprite = data.cardArt;
        }

        public void SetFanAngle(float angle)
        {
            _fanAngleZ = angle;
            
            // The angle is stored even with no visuals, so later reset tweens still rotate back to
            // it.
            if (_visualsRoot == null) return;

            // При развороте карты сразу обновляем её визуальный поворот, если она в hover (чтобы компенсация сработала динамически)
            if (_isHovered)
            {
                // With a separate visuals child, the child is turned against the fan angle, so an
                // angle of 8 gives -8. When the visuals root is the card itself, it is tweened to
                // 0. DOKill stops any running rotate before the new one starts.
                float compAngle = _visualsRoot == _rectTransform ? 0f : -_fanAngleZ;
                _visualsRoot.DOKill();
                _visualsRoot.DOLocalRotate(new Vector3(0, 0, compAngle), HoverDuration)
                    .SetEase(Ease.OutQuad)
                    .SetUpdate(true);
            }
        }

        private void OnLanguageChanged(LanguageChangedEvent evt)
        {
            RefreshLocalizedTexts();
            RefreshDynamicValues();
        }

        private void OnComboChanged(ComboChangedEvent evt)
        {
            RefreshDynamicValues();
        }

        private void RefreshDynamicValues()
        {
            if (_data == null) return;

            // Only Damage uses the combo, as in TurnManager; every other effect shows its baseValue.
            float multiplier = ComboManager.Instance != null && _data.effect == EffectType.Damage ? ComboManager.Instance.CurrentMultiplier : 1f;
            // Example: baseValue 7 with multiplier 1.5 gives 10.5, and Mathf.RoundToInt returns 10
            // because a half rounds to the even integer.
            int previewValue = Mathf.RoundToInt(_data.baseValue * multiplier);
            
            // A TextMeshPro rich-text colour tag. The same tagged string fills both the value text
            // and the {v} placeholder in the description.
            string coloredValue = $"<color=#FFFF00>{previewValue}</color>";

            if (_valueText != null)
            {
                _valueText.text = coloredValue;
            }

            if (_descriptionText != null)
            {
                // A description without a {v} placeholder is shown unchanged.
                _descriptionText.text = GetBaseDescription().Replace("{v}", coloredValue);
            }
        }

        private string GetBaseDescription()
        {
            // A literal description takes precedence over the localization key. Without a
            // LocalizationManager, the raw key itself is shown.
            if (!string.IsNullOrWhiteSpace(_data.descriptionText))
                return _data.descriptionText;
            
            if (LocalizationManager.Instance != null)
                return LocalizationManager.Instance.GetTranslation(_data.descriptionKey);
                
            return _data.descriptionKey;
        }

        private void RefreshLocalizedTexts()
        {
            if (_data == null) return;

            if (LocalizationManager.Instance != null)
            {
                if (_nameText) _nameText.text = LocalizationManager.Instance.GetTranslation(_data.cardNameKey);
            }
            else
            {
                if (_nameText) _nameText.text = _data.cardNameKey;
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!isCombatCard) return;
            if (_visualsRoot == null) return;
            
            // The flag is set first, because SetFanAngle and OnDestroy read it to know that hover
            // visuals and events are active.
            _isHovered = true;
            RaiseHoverEvents();
            ShowTargetPreviewIfNeeded();
            SetupHoverCanvas();
            SetupHoverVisuals();
        }

        private void RaiseHoverEvents()
        {
            if (_data != null)
            {
                EventBus<CardHoveredEvent>.Raise(new CardHoveredEvent(_data));
            }
            
            // The card's sibling index is passed as its position in the hand layout.
            UIHandController.Instance?.OnCardHovered(transform.GetSiblingIndex());
        }

        private void ShowTargetPreviewIfNeeded()
        {
            if (_data != null && _data.targetType == TargetingType.Single)
            {
                ShowTargetPreview();
            }
        }

        private void SetupHoverCanvas()
        {
            if (_canvas != null)
            {
                // Overriding sorting lets this card's own canvas draw above its siblings.
                // ResetCanvas only turns the override off and leaves sortingOrder at 50.
                _canvas.overrideSorting = true;
                _canvas.sortingOrder = SortOrderHover;
            }
        }

        private void SetupHoverVisuals()
        {
            // Scale & Move
            _visualsRoot.DOKill();
            // SetUpdate(true) runs the tweens on unscaled time, so hover still animates when
            // Time.timeScale is 0.
            _visualsRoot.DOScale(HoverScale, HoverDuration).SetUpdate(true);
            // OutBack overshoots slightly past the 150-unit offset before settling.
            _visualsRoot.DOAnchorPosY(HoverYOffset, HoverDuration).SetEase(Ease.OutBack).SetUpdate(true);
            // Выпрямляем карту (сбрасываем Z-поворот веера)
            _visualsRoot.DOLocalRotate(Vector3.zero, HoverDuration).SetEase(Ease.OutQuad).SetUpdate(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (!isCombatCard) return;
            if (_visualsRoot == null) return;

            // The unhover event is raised even when no data is set, unlike the hover event.
            _isHovered = false;
            EventBus<CardUnhoveredEvent>.Raise(new CardUnhoveredEvent());

            UIHandController.Instance?.OnCardUnhovered();

            ClearPreview();
            ResetCanvas();
            ResetHoverVisuals();
        }

        private void ResetCanvas()
        {
            if (_canvas != null)
            {
                _canvas.overrideSorting = false;
            }
        }

        private void ResetHoverVisuals()
        {
            // Плавный возврат в исходное положение карты
            _visualsRoot.DOKill();
            _visualsRoot.DOScale(1f, HoverDuration).SetUpdate(true);
            _visualsRoot.DOAnchorPosY(0f, HoverDuration).SetEase(Ease.OutQuad).SetUpdate(true);
            // Возвращаем свернутый Z-поворот
            _visualsRoot.DOLocalRotate(new Vector3(0, 0, _fanAngleZ), HoverDuration).SetEase(Ease.OutQuad).SetUpdate(true);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!isCombatCard) return;
            // A click only counts after OnPointerEnter has set the hover flag. The awaiting flag
            // stops a second click from playing the same card twice.
            if (!_isHovered || _data == null || _awaitingPlayResult) return;

            if (!CanPlayCard())
            {
                ShakeCard();
                return;
            }

            PlayCard();
        }

        private bool CanPlayCard()
        {
            // Without a TurnManager every card is playable. Otherwise, energy 2 against cost 3
            // fails, and the card shakes instead of playing.
            if (TurnManager.Instance == null) return true;
            return TurnManager.Instance.CurrentEnergy >= _data.energyCost;
        }

        private void PlayCard()
        {
            EnemyEntity target = SelectTarget();

            // A single-target card with no enemy found returns here without shaking. The card
            // stays in the hand and no event is raised.
            if (target == null && _data.targetType == TargetingType.Single)
            {
                Debug.LogWarning("[CardUI] Нет доступных целей!");
                return;
            }

            TryPlayCard(withLiftEffect: true, target: target);
        }

        private EnemyEntity SelectTarget()
        {
            if (_data.targetType != TargetingType.Single) return null;
            // This is the same selector the hover preview uses, so the previewed enemy is chosen
            // as long as the enemies have not changed since hover.
            return TargetSelector.FindWeakestEnemy();
        }

        private void ShakeCard()
        {
            if (_visualsRoot == null) return;
            _visualsRoot.DOKill();
            // Shakes for 0.3 seconds with strength 10 on X only, vibrato 10 and randomness 0.5.
            _visualsRoot.DOShakePosition(0.3f, new Vector3(10, 0, 0), 10, 0.5f)
                .SetEase(Ease.OutQuad)
                .SetUpdate(true);
        }

        private void ShowTargetPreview()
        {
            if (_data == null || _data.targetType != TargetingType.Single) return;
            
            _previewTarget = TargetSelector.FindWeakestEnemy();
            
            if (_previewTarget == null) return;

            int previewDamage = CalculateCardDamage();
            // Example: an enemy with HP 8 against a predicted 10 damage is flagged as a kill. HP
            // equal to the damage also counts.
            bool willKill = _previewTarget.HP <= previewDamage;

            _previewTarget.SetPreview(true, willKill);

            EventBus<CardTargetPreviewEvent>.Raise(new CardTargetPreviewEvent(_data, _previewTarget, willKill));
        }

        private void ClearPreview()
        {
            if (_previewTarget != null)
            {
                _previewTarget.SetPreview(false, false);
                _previewTarget = null;
            }
        }

        private int CalculateCardDamage()
        {
            // Applies the combo multiplier to baseValue without checking the effect type, then
            // rounds the result the same way as RefreshDynamicValues.
            int baseDmg = _data != null ? _data.baseValue : 0;
            float multiplier = ComboManager.Instance != null ? ComboManager.Instance.CurrentMultiplier : 1f;
            return Mathf.RoundToInt(baseDmg * multiplier);
        }

        /// <summary>
        /// Пытается сыграть карту (с целью, если она нужна)
        /// </summary>
        private void TryPlayCard(bool withLiftEffect, EnemyEntity target = null)
        {
            if (_awaitingPlayResult || _data == null) return;

            // Parent and sibling index are saved before the event, so ReturnToHand can put the
            // card back in the same slot.
            _awaitingPlayResult = true;
            _originalParent = transform.parent;
            _originalSiblingIndex = transform.GetSiblingIndex();
            // Once the card is committed to play, combo changes must no longer rewrite its value;
            // ReturnToHand binds it again if the play fails and the card returns.
            UnbindComboBinding();

            // DeckManager handles this event by moving the card from its hand list to the discard
            // pile.
            EventBus<CardPlayedEvent>.Raise(new CardPlayedEvent(_data, target));

            if (withLiftEffect && _visualsRoot != null)
            {
                _visualsRoot.DOKill();
                // A short lift of 60 units with a 1.08 scale over 0.08 seconds gives visual
                // feedback for the play.
                _visualsRoot.DOScale(1.08f, 0.08f).SetUpdate(true);
                _visualsRoot.DOAnchorPosY(_visualsRoot.anchoredPosition.y + 60, 0.08f).SetEase(Ease.OutQuad).SetUpdate(true);
            }

            _pendingDestroyTween?.Kill();
            // A failure that arrives within 0.05 seconds clears the flag and kills this tween. The
            // flag check inside the callback guards the destroy a second time.
            _pendingDestroyTween = DOVirtual.DelayedCall(0.05f, () =>
            {
                if (_awaitingPlayResult)
                {
                    Destroy(gameObject);
                }
            }).SetUpdate(true);
        }

        private void OnPlayFailed(CardPlayFailedEvent evt)
        {
            if (!_awaitingPlayResult || _data == null || evt.Card == null) return;
            // Failures are matched by card id, so failures for other cards are ignored.
            if (_data.id != evt.Card.id) return;

            _awaitingPlayResult = false;
            _pendingDestroyTween?.Kill();
            ReturnToHand();
        }

        private void ReturnToHand()
        {
            if (_canvas != null)
            {
                _canvas.overrideSorting = false;
            }

            transform.SetParent(_originalParent);
            transform.SetSiblingIndex(_originalSiblingIndex);
            // Rebinds only when the binding was released, which avoids subscribing twice.
            _comboChangedBinding ??= EventBus<ComboChangedEvent>.Bind(OnComboChanged);
            RefreshDynamicValues();
            
            if (_visualsRoot != null)
            {
                _visualsRoot.DOKill();
                // DOAnchorPos resets both X and Y, undoing the hover rise and the play lift
                // together.
                _visualsRoot.DOAnchorPos(Vector2.zero, HoverDuration).SetUpdate(true);
                _visualsRoot.DOScale(1f, HoverDuration).SetUpdate(true);
                _visualsRoot.DOLocalRotate(new Vector3(0, 0, _fanAngleZ), HoverDuration).SetEase(Ease.OutQuad).SetUpdate(true);
            }
        }

        private void OnDestroy()
        {
            // A card destroyed while hovered still raises an unhover event, so subscribers receive
            // a matching pair.
            if (_isHovered)
            {
                EventBus<CardUnhoveredEvent>.Raise(new CardUnhoveredEvent());
            }

            _visualsRoot?.DOKill();
            _pendingDestroyTween?.Kill();
            ClearPreview();
        }

        private void UnbindComboBinding()
        {
            _comboChangedBinding?.Unbind();
            // Nulling the field lets the ??= in ReturnToHand detect that it must bind again.
            _comboChangedBinding = null;
        }
    }
}
