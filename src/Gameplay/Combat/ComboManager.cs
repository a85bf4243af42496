/*
 * Tracks a combo streak from card plays received on the event bus and exposes it as a damage-style
 * multiplier through a single shared instance. Each play either extends the streak, when its
 * energy cost is exactly one more than the previous card's, or drops it to zero, and every change
 * is announced with a ComboChangedEvent.
 */
using Core.Events;
using UnityEngine;

namespace Gameplay.Combat
{
    /// <summary>
    /// Bookkeeps combo streaks from played cards, raising an event on each change.
    /// </summary>
    public class ComboManager : MonoBehaviour
    {
        public static ComboManager Instance { get; private set; }

        [SerializeField]
        private int _comboLevel;

        [SerializeField]
        private int _lastEnergyCost;

        [SerializeField]
        private int _maxComboSteps = 4;

        private IEventBinding<CardPlayedEvent> _cardPlayedBinding;

        /// <summary>
        /// Each level adds 0.25, so with the default cap of 4 the multiplier runs from 1.0 to 2.0.
        /// </summary>
        public float CurrentMultiplier => 1f + (_comboLevel * 0.25f);
        public int CurrentComboLevel => _comboLevel;

        private void Awake()
        {
            // A second instance destroys its own GameObject so the first one stays the shared
            // Instance.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            _comboLevel = 0;
            // Starting at -1 means a first card costing 0 already counts as a step, raising the
            // level to 1.
            _lastEnergyCost = -1;
        }

        private void OnEnable()
        {
            _cardPlayedBinding = EventBus<CardPlayedEvent>.Bind(OnCardPlayed);
        }

        private void OnDisable()
        {
            _cardPlayedBinding?.Unbind();
        }

        private void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
        }

        private void OnCardPlayed(CardPlayedEvent evt)
        {
            if (evt.Card == null) return;

            // Increment combo when cost rises by 1; reset otherwise.
            if (evt.Card.energyCost == _lastEnergyCost + 1)
            {
                // The level stops at the cap, so a fifth rising card leaves the default level at
                // 4.
                _comboLevel = Mathf.Min(_comboLevel + 1, _maxComboSteps);
            }
            else
            {
                _comboLevel = 0;
            }

            // The cost is stored even after a reset, so the next streak is measured from this
            // card.
            _lastEnergyCost = evt.Card.energyCost;
            EventBus<ComboChangedEvent>.Raise(new ComboChangedEvent(_comboLevel));
        }

        /// <summary>
        /// Returns the current combo multiplier.
        /// </summary>
        public float GetComboMultiplier()
        {
            return CurrentMultiplier;
        }

        /// <summary>
        /// Resets the combo streak.
        /// </summary>
        public void ResetCombo()
        {
            _comboLevel = 0;
            _lastEnergyCost = -1;
            EventBus<ComboChangedEvent>.Raise(new ComboChangedEvent(_comboLevel));
        }
    }
}
