// Pooling: PoolManager spawning the Game scene's ImpactVFX (VFXImpact shake and particles, AutoDespawn), then
// how long AutoDespawn waits, an early despawn, and objects the pool did not make.
using Core.Camera;
using Core.Pooling;
using Example;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class PoolingTests : GameTest
    {
        /// <summary>
        /// This is the prefab asset itself, so changing its particle settings below changes every
        /// later spawn in that test.
        /// </summary>
        private static GameObject Prefab => (GameObject)Scenes.Assets["ImpactVFX"];
        private static GameObject Spawn(GameObject prefab) => PoolManager.Instance.Spawn(prefab, Vector3.one, Quaternion.identity);
        /// <summary>
        /// Each object the pool has to make logs one line, so the count is the number made, not the
        /// number spawned.
        /// </summary>
        private static int NewInstances() => Host.Log.FindAll(l => l.StartsWith("[PoolManager] New instance")).Count;

        [Fact]
        public void AnImpactShakesPlaysItsParticlesAndReturnsToThePoolForReuse()
        {
            Random.InitState(5);
            StartFight();
            Run("call PoolManager.Spawn ImpactVFX 1,2,0 0,0,0");
            // Spawned objects sit under the pool manager, named after the prefab.
            var vfx = Host.Find("PoolManager/ImpactVFX(Clone)");
            Assert.Equal(new Vector3(1, 2, 0), vfx.transform.position);
            Assert.True(vfx.GetComponent<ParticleSystem>().isPlaying);
            // The impact shakes the camera at once, moving it off its rest position.
            Assert.NotEqual(Vector3.zero, CameraManager.Instance.GetComponentInChildren<Camera>().transform.localPosition);

            Run("wait 0.7");
            Assert.True(vfx.activeSelf);
            // The particles last 0.5 + 0.3 = 0.8 s, so the object is still out at 0.7 s and back
            // in the pool at 0.85 s.
            Run("wait 0.15"); // particles: duration 0.5 + lifetime 0.3
            Assert.False(vfx.activeSelf);
            // A returned object is placed back at its parent's origin.
            Assert.Equal(Vector3.zero, vfx.transform.localPosition);

            Run("call PoolManager.Spawn ImpactVFX 3,3,0 0,0,0");
            Assert.True(vfx.activeSelf);
            // The second spawn reuses the returned object, so only one was ever made.
            Assert.Equal(1, NewInstances());
        }

        [Fact]
        public void AutoDespawnWaitsForTheLatestParticleOrItsLifetimeEvenWhenPaused()
        {
            StartFight();
            // The pause stops scaled time, and both objects still leave, so their timers use
            // unscaled time.
            Run("click PauseButton");
            var main = Prefab.GetComponent<ParticleSystem>().main;
            // Despawn waits for the longest case: the largest delay, 0.5, plus the 0.5 s duration
            // plus the largest lifetime, 0.6, which is 1.6 s.
            main.startDelay = new ParticleSystem.MinMaxCurve(0.1f, 0.5f);
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.2f, 0.6f);
            var plain = Host.Prefab("Plain");
            // An object with no particle system falls back to a lifetime of 1 s.
            plain.AddComponent<AutoDespawn>(); // no particles: its lifetime, 1 s

            var vfx = Spawn(Prefab);
            var other = Spawn(plain);
            Run("wait 0.95");
            Assert.True(vfx.activeSelf && other.activeSelf);
            // The plain object leaves between 0.95 and 1.05 s.
            Run("wait 0.1");
            Assert.True(vfx.activeSelf);
            Assert.False(other.activeSelf);
            Run("wait 0.5");
            Assert.True(vfx.activeSelf);
            // The effect leaves between 1.55 and 1.65 s, around the 1.6 s worked out above.
            Run("wait 0.1");
            Assert.False(vfx.activeSelf); // delay 0.5 + duration 0.5 + lifetime 0.6
        }

        [Fact]
        public void AnEarlyDespawnCancelsTheTimerAndDestroyedOnesOrStrangersAreNotReused()
        {
            StartFight();
            var vfx = Spawn(Prefab);
            Run("wait 0.5");
            PoolManager.Instance.Despawn(vfx);
            Run("wait 0.5"); // its cancelled timer would have despawned it a second time here
            // The same object comes back from the pool, since the old timer did not put it back
            // twice.
            Assert.Same(vfx, Spawn(Prefab));
            var second = Spawn(Prefab);
            Assert.NotSame(vfx, second);
            // Both objects were spawned at the same moment, so both leave 0.8 s later, between
            // 0.75 and 0.85 s.
            Run("wait 0.75"); // the respawn waits its full 0.8 s again
            Assert.True(vfx.activeSelf);
            Run("wait 0.1");
            Assert.False(vfx.activeSelf || second.activeSelf);

            Object.Destroy(second); // the latest one returned, on top of the pool
            Run("wait 0.01");
            // The pool skips the destroyed entry and hands out the next one, so no third object is
            // made.
            Assert.Same(vfx, Spawn(Prefab));
            Assert.Equal(2, NewInstances());

            var stranger = new GameObject("Stranger");
            // An object the pool did not make is destroyed, not kept, and is gone a frame later.
            PoolManager.Instance.Despawn(stranger);
            Run("wait 0.01");
            // The check uses Unity's overloaded == null, which is true for a destroyed object.
            Assert.True(stranger == null);
        }
    }
}
