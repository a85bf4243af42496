namespace Gameplay.Combat
{
    /// <summary>
    /// Picks targets for single-target cards among the enemies registered with TurnManager.
    /// </summary>
    public static class TargetSelector
    {
        /// <summary>
        /// The living registered enemy with the lowest HP (the first of equals), or null.
        /// </summary>
        public static EnemyEntity FindWeakestEnemy()
        {
            if (TurnManager.Instance == null) return null;

            EnemyEntity weakest = null;
            foreach (var enemy in TurnManager.Instance.Enemies)
            {
                if (enemy == null || enemy.IsDead) continue;
                if (weakest == null || enemy.HP < weakest.HP)
                    weakest = enemy;
            }
            return weakest;
        }
    }
}
