/*
 * Lists the three kinds of intent: attack, block and heal.
 */
namespace Gameplay.Cards
{
    public enum IntentType
    {
        Attack,
        Block,
        Heal,
    }
}
