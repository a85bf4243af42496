using Core.Events;
using Core.Pooling;
using UnityEngine;

namespace Gameplay.VFX
{
    /// <summary>
    /// Pooled impact effect that plays its particles on spawn and can raise a camera shake; one per
    /// object so the cached particle system is unambiguous.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class VFXImpact : MonoBehaviour, IPoolable
    {
        [SerializeField] private bool _shakeCamera = false;
        
        [SerializeField] private float _shakeIntensity = 0.5f;

        /// <summary>
        /// Duration and intensity are passed unchanged in the shake event; they are read only when
        /// _shakeCamera is set.
        /// </summary>
        [SerializeField] private float _shakeDuration = 0.2f;

        // Cached components to avoid GetComponent spam on every spawn
        private ParticleSystem _particleSystem;

        private void Awake()
        {
            TryGetComponent(out _particleSystem);
        }

        public void OnSpawn()
        {
            // The shake fires on every spawn, so a reused instance shakes again each time it
            // leaves the pool.
            if (_shakeCamera)
            {
                EventBus<CameraShakeEvent>.Raise(new CameraShakeEvent(_shakeIntensity, _shakeDuration));
            }

            // Ensure we have the reference (in case Awake didn't catch it if added dynamically)
            if (_particleSystem == null)
            {
                TryGetComponent(out _particleSystem);
            }

            // Without a ParticleSystem the spawn still succeeds and only the optional shake
            // happens.
            _particleSystem?.Play();
        }

        // Called when returned to Pool
        public void OnDespawn()
        {
            // Stop emitting new particles; existing ones finish on their own
            _particleSystem?.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }
    }
}
