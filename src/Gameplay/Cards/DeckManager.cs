/*
 * Keeps the draw pile, hand and discard pile as lists of CardData in a scene-wide singleton.
 * InitializeDeck, or StartCombat and ResetDeck using the serialized starting list, fills and
 * shuffles the draw pile. DrawCard moves the last draw-pile card into the hand and raises
 * CardDrawnEvent; when the draw pile is empty it first reshuffles the discard into it.
 * CardPlayedEvent moves a played card from hand to discard, and DiscardHand moves the whole hand
 * there.
 */
#nullable disable
using System.Collections.Generic;
using UnityEngine;
using Core.Events;
using UI.Combat;

namespace Gameplay.Cards
{
    /// <summary>
    /// Управляет колодами карт: DrawPile, Hand, DiscardPile
    /// </summary>
    public class DeckManager : MonoBehaviour
    {
        /// <summary>
        /// The list used by ResetDeck and StartCombat.
        /// </summary>
        [SerializeField] private List<CardData> _debugStartingDeck;

        public static DeckManager Instance { get; private set; }

        private readonly List<CardData> _drawPile = new List<CardData>();
        private readonly List<CardData> _hand = new List<CardData>();
        private readonly List<CardData> _discardPile = new List<CardData>();

        private IEventBinding<CardPlayedEvent> _cardPlayedBinding;

        private void Awake()
        {
            // A second instance destroys its own GameObject and leaves the first as Instance.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;
        }

        private void OnEnable()
        {
            _cardPlayedBinding = EventBus<CardPlayedEvent>.Bind(OnCardPlayed);
        }

        private void OnDisable()
        {
            _cardPlayedBinding?.Unbind();
        }

        /// <summary>
        /// Инициализировать DrawPile из стартовой колоды
        /// </summary>
        public void InitializeDeck(List<CardData> startingDeck)
        {
            _drawPile.Clear();
            _hand.Clear();
            _discardPile.Clear();

            // The piles hold references to the given CardData objects, so the same object listed
            // twice appears twice in the draw pile.
            _drawPile.AddRange(startingDeck);
            Shuffle(_drawPile);
        }

        /// <summary>
        /// Взять карту из DrawPile в Hand
        /// </summary>
        public void DrawCard()
        {
            // The discard is reshuffled only once the draw pile is empty. With both piles empty,
            // DrawCard does nothing and raises no event.
            if (_drawPile.Count == 0)
            {
                if (_discardPile.Count == 0)
                    return;

                _drawPile.AddRange(_discardPile);
                _discardPile.Clear();
                Shuffle(_drawPile);
            }

            // Taking from the end avoids shifting the list. The shuffle makes the end card random.
            int lastIndex = _drawPile.Count - 1;
            CardData card = _drawPile[lastIndex];
            _drawPile.RemoveAt(lastIndex);

            _hand.Add(card);

            EventBus<CardDrawnEvent>.Raise(new CardDrawnEvent(card));
        }

        private void OnCardPlayed(CardPlayedEvent evt)
        {
            // Remove drops only the first matching reference. The card is added to the discard
            // pile whether or not it was found in the hand.
            _hand.Remove(evt.Card);
            _discardPile.Add(evt.Card);
        }

        public void DrawCards(int amount)
        {
            // An amount of zero or less draws nothing. Once both piles are empty, further
            // iterations draw nothing.
            for (int i = 0; i < amount; i++)
            {
                DrawCard();
            }
        }

        public void DiscardHand()
        {
            // HandDiscardedEvent is raised even when the hand was already empty.
            _discardPile.AddRange(_hand);
            _hand.Clear();

            EventBus<HandDiscardedEvent>.Raise(new HandDiscardedEvent());
        }

        public bool HasCardsInHand() => _hand.Count > 0;
        public int GetHandCount() => _hand.Count;

        /// <summary>
        /// Returns the live list itself, so a caller's changes alter the hand directly.
        /// </summary>
        public List<CardData> Hand => _hand;

        /// <summary>
        /// Сброс колоды в исходное состояние (для нового боя)
        /// </summary>
        public void ResetDeck()
        {
            Debug.Log("[DeckManager] ResetDeck() called");
            
            _drawPile.Clear();
            _hand.Clear();
            _discardPile.Clear();
            
            InitializeDeck(_debugStartingDeck);
            Debug.Log($"[DeckManager] Deck reset. Draw pile: {_drawPile.Count}, Hand: {_hand.Count}, Discard: {_discardPile.Count}");
        }

        /// <summary>
        /// Старт боя — инициализирует колоду если нужно и готовит для взятия карт
        /// </summary>
        [ContextMenu("Debug: Start Combat")]
        public void StartCombat()
        {
            Debug.Log("[DeckManager] StartCombat() called");

            // Initializes only when both the draw pile and the hand are empty. For example, with
            // draw 0, hand 0 and discard 5, InitializeDeck also clears those 5 discards.
            if (_drawPile.Count == 0 && _hand.Count == 0)
            {
                InitializeDeck(_debugStartingDeck);
            }

            Debug.Log($"[DeckManager] Combat started. Draw pile: {_drawPile.Count}");
        }

        /// <summary>
        /// DEBUG: Взять одну карту
        /// </summary>
        [ContextMenu("Debug: Draw 1 Card")]
        private void DebugDrawCard()
        {
            DrawCard();
        }

        private static void Shuffle(List<CardData> list)
        {
            // Fisher–Yates shuffle. Random.Range with ints excludes the maximum, so i + 1 lets an
            // element stay in place. For three cards, i = 2 picks j from 0 to 2, then i = 1 picks
            // j from 0 to 1.
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = Random.Range(0, i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }
    }
}
