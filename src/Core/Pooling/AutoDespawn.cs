/*
 * Returns a pooled object to its pool after a timed wait that starts on each spawn. OnSpawn
 * replaces any pending wait with a new cancellable one and OnDespawn cancels it, so at most one
 * wait is live. The wait is the fixed lifetime or, when particle waiting is on and a
 * ParticleSystem is attached, an estimate of how long its particles last. An uncancelled wait ends
 * by passing the object to PoolManager.Instance.Despawn if a manager exists.
 */
using System;
using System.Threading;
using Core.Pooling;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Core.Pooling
{
    [DisallowMultipleComponent]
    public sealed class AutoDespawn : MonoBehaviour, IPoolable
    {
        [SerializeField, Min(0f)]
        private float _lifetime = 1f;

        [SerializeField]
        private bool _waitForParticles = true;

        private ParticleSystem _particleSystem;
        /// <summary>
        /// Owns the pending wait; it is null when none is scheduled and is disposed as soon as it
        /// is cancelled.
        /// </summary>
        private CancellationTokenSource _despawnCts;

        public void OnSpawn()
        {
            RestartRoutine();
        }

        public void OnDespawn()
        {
            CancelRoutine();
        }


        private void RestartRoutine()
        {
            CancelRoutine();
            // Linking to the destroy token means destroying the object also cancels the wait.
            _despawnCts = CancellationTokenSource.CreateLinkedTokenSource(this.GetCancellationTokenOnDestroy());
            ScheduleAsync(_despawnCts.Token).Forget();
        }

        private void CancelRoutine()
        {
            if (_despawnCts == null)
            {
                return;
            }

            _despawnCts.Cancel();
            _despawnCts.Dispose();
            _despawnCts = null;
        }

        private async UniTaskVoid ScheduleAsync(CancellationToken token)
        {
            try
            {
                float duration = _waitForParticles && TryGetParticleSystem(out var particleSystem)
                    ? ComputeParticleDuration(particleSystem)
                    : _lifetime;

                if (duration > 0f)
                {
                    // Unscaled time keeps the countdown running when Time.timeScale is 0, for
                    // example during a pause.
                    await UniTask.Delay(TimeSpan.FromSeconds(duration), DelayType.UnscaledDeltaTime, cancellationToken: token);
                }
                else
                {
                    // A zero lifetime still waits one frame instead of despawning during OnSpawn.
                    await UniTask.Yield(token);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation means the object was despawned or destroyed first, so it must not
                // be despawned again.
                return;
            }

            if (token.IsCancellationRequested)
            {
                return;
            }

            if (PoolManager.Instance != null)
            {
                PoolManager.Instance.Despawn(gameObject);
            }
        }

        private bool TryGetParticleSystem(out ParticleSystem particleSystem)
        {
            if (_particleSystem != null)
            {
                particleSystem = _particleSystem;
                return true;
            }

            if (TryGetComponent(out particleSystem))
            {
                // Cached after the first successful lookup so later spawns skip the component
                // search.
                _particleSystem = particleSystem;
                return true;
            }

            particleSystem = null;
            return false;
        }

        private static float ComputeParticleDuration(ParticleSystem ps)
        {
            var main = ps.main;
            float duration = main.duration;
            float startDelay = main.startDelay.constantMax;

            var lifetime = main.startLifetime;
            float maxLifetime = lifetime.mode switch
            {
                ParticleSystemCurveMode.Curve => EvaluateCurveMax(lifetime.curve) * lifetime.curveMultiplier,
                ParticleSystemCurveMode.TwoCurves => Mathf.Max(EvaluateCurveMax(lifetime.curveMin), EvaluateCurveMax(lifetime.curveMax)) * lifetime.curveMultiplier,
                ParticleSystemCurveMode.TwoConstants => lifetime.constantMax,
                _ => lifetime.constant
            };

            // Example: a start delay of 0.5, a duration of 2 and a constant lifetime of 1.5 give 4
            // seconds.
            return startDelay + duration + maxLifetime;
        }

        private static float EvaluateCurveMax(AnimationCurve curve)
        {
            // A missing or keyless curve adds no lifetime.
            if (curve == null || curve.length == 0)
            {
                return 0f;
            }

            // Only keyframe values are compared, so the result is the largest key value rather
            // than a sampled peak between keys.
            float max = float.MinValue;
            foreach (var key in curve.keys)
            {
                if (key.value > max)
                {
                    max = key.value;
                }
            }

            return max;
        }
    }
}
