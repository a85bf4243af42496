using Core.Events;
using DG.Tweening;
using Gameplay.Genome;
using UnityEngine;
using System.Collections.Generic;

namespace UI
{
    public class GenomeDraftPanel : MonoBehaviour
    {
        [Header("Settings")]
        [SerializeField] private TraitCardUI _cardPrefab;
        [SerializeField] private Transform _cardsContainer;
        [SerializeField] private CanvasGroup _mainCanvasGroup;

        private IEventBinding<TraitDraftGeneratedEvent> _draftBinding;
        private readonly List<TraitCardUI> _spawnedCards = new List<TraitCardUI>();
        private Tween _fadeTween;

        private void OnEnable()
        {
            // Panel starts invisible and ignores clicks until a draft arrives.
            _draftBinding = EventBus<TraitDraftGeneratedEvent>.Bind(OnDraftGenerated);
            // Start hidden
            if (_mainCanvasGroup != null)
            {
                _mainCanvasGroup.alpha = 0f;
                _mainCanvasGroup.blocksRaycasts = false;
                _mainCanvasGroup.interactable = false;
            }
        }

        /// <summary>
        /// Disabling kills the fade and destroys cards at once, so a pending fade-out callback
        /// never runs; while cards are shown, the gameplay lock it would have released is
        /// released here.
        /// </summary>
        private void OnDisable()
        {
            _draftBinding?.Unbind();
            _fadeTween?.Kill();
            if (_spawnedCards.Count > 0) UnifiedUIController.Instance?.SetGameplayLock(false);
            ClearCards();
        }

        private void OnDraftGenerated(TraitDraftGeneratedEvent evt)
        {
            if (_cardPrefab == null || _cardsContainer == null)
            {
                Debug.LogWarning("GenomeDraftPanel is missing card prefab or cards container.");
                return;
            }

            // Cards from an earlier draft are removed so a second draft event never shows both
            // sets.
            ClearCards();

            for (int i = 0; i < evt.DraftedTraits.Count; i++)
            {
                var card = Instantiate(_cardPrefab, _cardsContainer);
                card.Setup(evt.DraftedTraits[i], OnTraitSelected);
                _spawnedCards.Add(card);

                // Показываем с задержкой поочередно
                card.PlayAppearAnimation(i * 0.15f);
            }

            // Показываем плавно
            _fadeTween?.Kill();
            if (_mainCanvasGroup != null)
            {
                _mainCanvasGroup.alpha = 0f;
                _mainCanvasGroup.blocksRaycasts = true;
                _mainCanvasGroup.interactable = true;
                _fadeTween = _mainCanvasGroup.DOFade(1f, 0.5f);
            }

            // Блокировка входного управления в юите во время Draft-фазы
            UnifiedUIController.Instance?.SetGameplayLock(true);
        }

        private void OnTraitSelected(GeneTraitSO trait)
        {
            // Selection is applied immediately; the fade below is only visual.
            GenomeManager.Instance.SelectTrait(trait);

            _fadeTween?.Kill();
            if (_mainCanvasGroup != null)
            {
                // Clicks stop at once, so a second card cannot be chosen mid-fade; the gameplay
                // lock is released only after the fade-out ends.
                _mainCanvasGroup.blocksRaycasts = false;
                _mainCanvasGroup.interactable = false;
                _fadeTween = _mainCanvasGroup.DOFade(0f, 0.3f).OnComplete(() => 
                {
                    UnifiedUIController.Instance?.SetGameplayLock(false);
                    ClearCards();
                });
            }
            else
            {
                UnifiedUIController.Instance?.SetGameplayLock(false);
                ClearCards();
            }
        }

        private void ClearCards()
        {
            // Null checks skip cards already destroyed elsewhere; the list is emptied either way.
            for (int i = 0; i < _spawnedCards.Count; i++)
            {
                if (_spawnedCards[i] != null)
                    Destroy(_spawnedCards[i].gameObject);
            }
            _spawnedCards.Clear();
        }
    }
}
