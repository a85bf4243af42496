/*
 * Keeps an enemy's fight state as plain ints: HP, block, and one pending intent. The turn order
 * comes from outside. ChooseIntent arms an intent, PerformAction spends it once, and ResetBlock
 * clears the block. TakeDamage can arrive at any time and unregisters the enemy from TurnManager
 * when HP reaches zero. Each block change is raised on EventBus with the enemy's index in
 * TurnManager.Enemies, and each state change rewrites the status label.
 */
using Core;
using Core.Events;
using Gameplay.Cards;
using TMPro;
using UnityEngine;

namespace Gameplay.Combat
{
    /// <summary>
    /// An enemy in the fight: registers with TurnManager, picks an intent each player turn and carries
    /// it out on the enemy turn. Block absorbs damage first; at 0 HP it is dead and leaves the fight.
    /// </summary>
    public class EnemyEntity : MonoBehaviour, IDamageable
    {
        [Header("Stats")]
        [SerializeField] private int _maxHP = 30;

        [Header("Intent Amounts")]
        [SerializeField] private int _attackDamage = 6;
        [SerializeField] private int _blockAmount = 5;
        [SerializeField] private int _healAmount = 4;

        [Header("View")]
        [Tooltip("Shows HP, block and intent.")]
        [SerializeField] private TextMeshProUGUI _statusText;
        [Tooltip("Switched on while a card targets this enemy.")]
        [SerializeField] private GameObject _previewHighlight;
        [Tooltip("Switched on while the previewed card would kill this enemy.")]
        [SerializeField] private GameObject _lethalHighlight;

        private int _block;
        private IntentType _intent;
        private bool _hasIntent;

        public int HP { get; private set; }
        public bool IsDead { get; private set; }

        private void Awake()
        {
            // HP starts full; the highlights start hidden.
            HP = _maxHP;
            SetPreview(false, false);
            RefreshStatus();
        }

        private void Start()
        {
            // Registered in Start rather than Awake, so TurnManager.Instance has had its own Awake
            // by then.
            TurnManager.Instance.RegisterEnemy(this);
        }

        public void ChooseIntent()
        {
            // The int overload's upper bound is exclusive, so the roll runs from 0 to count-1,
            // cast back to IntentType.
            _intent = (IntentType)Random.Range(0, System.Enum.GetValues(typeof(IntentType)).Length);
            _hasIntent = true;
            Debug.Log($"[EnemyEntity] {name} intends {_intent} ({IntentAmount()})");
            RefreshStatus();
        }

        public void PerformAction()
        {
            // Each intent is spent once: a second call without a new ChooseIntent does nothing.
            if (IsDead || !_hasIntent) return;

            switch (_intent)
            {
                case IntentType.Attack:
                    Debug.Log($"[EnemyEntity] {name} attacks for {_attackDamage}");
                    TurnManager.Instance.DamagePlayer(_attackDamage);
                    break;
                case IntentType.Block:
                    Debug.Log($"[EnemyEntity] {name} blocks {_blockAmount}");
                    // Block stacks across turns until ResetBlock.
                    SetBlock(_block + _blockAmount);
                    break;
                case IntentType.Heal:
                    // Healing is capped at _maxHP, e.g. 16 + 4 with max 18 gives 18.
                    HP = Mathf.Min(HP + _healAmount, _maxHP);
                    Debug.Log($"[EnemyEntity] {name} heals {_healAmount}. HP: {HP}/{_maxHP}");
                    break;
            }

            _hasIntent = false;
            RefreshStatus();
        }

        public void TakeDamage(float amount, GameObject source)
        {
            if (IsDead) return;

            // Trace: TakeDamage(7.4) with block 4 gives damage 7 and absorbed 4. Block drops to 0
            // and HP loses 3.
            int damage = Mathf.RoundToInt(amount);
            int absorbed = Mathf.Min(_block, damage);
            if (absorbed > 0)
                SetBlock(_block - absorbed);

            // HP is clamped at 0, so overkill never goes negative.
            HP = Mathf.Max(HP - (damage - absorbed), 0);
            Debug.Log($"[EnemyEntity] {name} takes {damage} ({absorbed} blocked). HP: {HP}/{_maxHP}");

            // IsDead makes later TakeDamage and PerformAction calls return at once.
            if (HP == 0)
            {
                IsDead = true;
                SetPreview(false, false);
                Debug.Log($"[EnemyEntity] {name} is dead");
                // TurnManager checks the end of the fight itself once the list is empty.
                TurnManager.Instance.UnregisterEnemy(this);
            }

            RefreshStatus();
        }

        public void ResetBlock()
        {
            SetBlock(0);
            RefreshStatus();
        }

        public void SetPreview(bool show, bool lethal)
        {
            if (_previewHighlight != null)
                _previewHighlight.SetActive(show && !IsDead);
            if (_lethalHighlight != null)
                _lethalHighlight.SetActive(show && lethal && !IsDead);
        }

        private void SetBlock(int block)
        {
            _block = block;
            // The id is the enemy's index in TurnManager.Enemies.
            EventBus<EnemyBlockChangedEvent>.Raise(new EnemyBlockChangedEvent(TurnManager.Instance.Enemies.IndexOf(this), _block));
        }

        /// <summary>
        /// Any intent other than Attack or Block reports the heal amount.
        /// </summary>
        private int IntentAmount() => _intent switch
        {
            IntentType.Attack => _attackDamage,
            IntentType.Block => _blockAmount,
            _ => _healAmount
        };

        private void RefreshStatus()
        {
            if (_statusText == null) return;

            // For example "Slime HP 18/18 Block 0 Intent: -" before any intent is chosen.
            string intent = IsDead ? "dead" : _hasIntent ? $"{_intent} {IntentAmount()}" : "-";
            _statusText.text = $"{name} HP {HP}/{_maxHP} Block {_block} Intent: {intent}";
        }
    }
}
