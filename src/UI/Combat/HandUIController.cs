using System.Collections.Generic;
using Core.Events;
using Gameplay.Cards;
using UnityEngine;

namespace UI.Combat
{
    /// <summary>
    /// Shows the hand: a CardUI per drawn card under the hand container, laid out as a fan in sibling
    /// order. A hovered card pushes its neighbours apart. Played cards destroy themselves, so the fan
    /// closes up once they have left the container.
    /// </summary>
    public class HandUIController : MonoBehaviour
    {
        [Header("References")]
        [SerializeField] private CardUI _cardPrefab;
        [SerializeField] private RectTransform _handContainer;

        [Header("Fan")]
        [SerializeField] private float _cardSpacing = 120f;
        [SerializeField] private float _anglePerCard = 4f;
        [SerializeField] private float _arcHeight = 8f;
        [SerializeField] private float _hoverSpread = 60f;

        public static HandUIController Instance { get; private set; }

        private IEventBinding<CardDrawnEvent> _cardDrawnBinding;
        private IEventBinding<HandDiscardedEvent> _handDiscardedBinding;
        private readonly List<CardUI> _cards = new List<CardUI>();
        private int _hoveredIndex = -1;
        private int _laidOutChildCount;

        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;
        }

        private void OnEnable()
        {
            _cardDrawnBinding = EventBus<CardDrawnEvent>.Bind(OnCardDrawn);
            _handDiscardedBinding = EventBus<HandDiscardedEvent>.Bind(OnHandDiscarded);
        }

        private void OnDisable()
        {
            _cardDrawnBinding?.Unbind();
            _handDiscardedBinding?.Unbind();
        }

        private void LateUpdate()
        {
            // Destroyed cards leave the container at the end of their frame; close the fan then.
            // Only the hovered card is played away, so its spread goes with it.
            if (_handContainer.childCount != _laidOutChildCount)
            {
                _hoveredIndex = -1;
                LayoutCards();
            }
        }

        public void OnCardHovered(int siblingIndex)
        {
            _hoveredIndex = siblingIndex;
            LayoutCards();
        }

        public void OnCardUnhovered()
        {
            _hoveredIndex = -1;
            LayoutCards();
        }

        private void OnCardDrawn(CardDrawnEvent evt)
        {
            var card = Instantiate(_cardPrefab, _handContainer);
            card.Setup(evt.Card);
            LayoutCards();
        }

        private void OnHandDiscarded(HandDiscardedEvent evt)
        {
            for (int i = _handContainer.childCount - 1; i >= 0; i--)
            {
                Destroy(_handContainer.GetChild(i).gameObject);
            }
            _hoveredIndex = -1;
            Debug.Log("[HandUIController] Hand discarded");
        }

        private void LayoutCards()
        {
            _laidOutChildCount = _handContainer.childCount;
            _cards.Clear();
            int hovered = -1;
            for (int i = 0; i < _handContainer.childCount; i++)
            {
                var card = _handContainer.GetChild(i).GetComponent<CardUI>();
                if (card == null) continue;
                if (i == _hoveredIndex) hovered = _cards.Count;
                _cards.Add(card);
            }

            float middle = (_cards.Count - 1) / 2f;
            for (int i = 0; i < _cards.Count; i++)
            {
                float offset = i - middle;
                float x = offset * _cardSpacing;
                // Neighbours move away from the hovered card, the nearest ones the most.
                if (hovered >= 0 && i != hovered)
                    x += Mathf.Sign(i - hovered) * _hoverSpread / Mathf.Abs(i - hovered);

                var rect = _cards[i].GetComponent<RectTransform>();
                rect.anchoredPosition = new Vector2(x, -offset * offset * _arcHeight);
                _cards[i].SetFanAngle(-offset * _anglePerCard);
            }
        }
    }
}
