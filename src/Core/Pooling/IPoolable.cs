/*
 * Hooks a pool calls on an object when it is spawned and when it is returned.
 */
namespace Core.Pooling
{
    public interface IPoolable
    {
        void OnSpawn();
        void OnDespawn();
    }
}
