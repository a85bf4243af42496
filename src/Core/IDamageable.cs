/*
 * Contract for anything that can take a damage amount along with the GameObject that dealt it.
 */
using UnityEngine;

namespace Core
{
    public interface IDamageable
    {
        void TakeDamage(float amount, GameObject source);
    }
}
