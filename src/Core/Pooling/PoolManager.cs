using System.Collections.Generic;
using UnityEngine;

namespace Core.Pooling
{
    /// <summary>
    /// Kept across scenes. Hands out instances of prefabs, reusing returned ones; pooled objects live
    /// under this object. IPoolable components hear OnSpawn and OnDespawn.
    /// </summary>
    public class PoolManager : MonoBehaviour
    {
        public static PoolManager Instance { get; private set; }

        private readonly Dictionary<GameObject, Stack<GameObject>> _available = new Dictionary<GameObject, Stack<GameObject>>();
        private readonly Dictionary<GameObject, GameObject> _prefabOf = new Dictionary<GameObject, GameObject>();

        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// Reuses an inactive instance of prefab or instantiates one, places and activates it, then
        /// calls OnSpawn on its IPoolable components.
        /// </summary>
        public GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation)
        {
            GameObject obj = null;
            if (_available.TryGetValue(prefab, out var stack))
            {
                // Skips instances destroyed while they waited in the pool.
                while (obj == null && stack.Count > 0)
                    obj = stack.Pop();
            }

            if (obj == null)
            {
                obj = Instantiate(prefab, position, rotation, transform);
                _prefabOf[obj] = prefab;
                Debug.Log($"[PoolManager] New instance of {prefab.name}");
            }
            else
            {
                obj.transform.position = position;
                obj.transform.rotation = rotation;
            }

            obj.SetActive(true);
            foreach (var poolable in obj.GetComponents<IPoolable>())
                poolable.OnSpawn();
            return obj;
        }

        /// <summary>
        /// Calls OnDespawn, resets the transform, deactivates the object and keeps it for the next
        /// Spawn; an object this pool did not spawn is destroyed.
        /// </summary>
        public void Despawn(GameObject obj)
        {
            if (obj == null) return;

            if (!_prefabOf.TryGetValue(obj, out var prefab))
            {
                Debug.Log($"[PoolManager] {obj.name} is not pooled; destroying it");
                Destroy(obj);
                return;
            }

            foreach (var poolable in obj.GetComponents<IPoolable>())
                poolable.OnDespawn();

            obj.transform.localPosition = Vector3.zero;
            obj.transform.localRotation = Quaternion.identity;
            obj.transform.localScale = prefab.transform.localScale;
            obj.SetActive(false);

            if (!_available.TryGetValue(prefab, out var stack))
                _available[prefab] = stack = new Stack<GameObject>();
            stack.Push(obj);
        }
    }
}
