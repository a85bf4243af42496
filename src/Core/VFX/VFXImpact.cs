using Core.Pooling;
using UnityEngine;

namespace Core.VFX
{
    /// <summary>
    /// Attached to impact VFX prefabs. Implements IPoolable so the pool can
    /// reset the transform when recycling. The pool's auto-return co-routine
    /// handles despawn based on tracked particle max duration.
    /// </summary>
    public sealed class VFXImpact : MonoBehaviour, IPoolable
    {
        #region IPoolable

        /// <summary>
        /// Empty because the pool itself resets the transform and schedules the return.
        /// </summary>
        public void OnSpawn() { }

        public void OnDespawn() { }

        #endregion
    }
}
