// Stand-in for Unity's UnityEngine.Pool.ObjectPool<T>, not Unity's code: a stack of released objects with the
// create/get/release/destroy callbacks; releasing while maxSize objects are already waiting destroys the object instead.
using System;
using System.Collections.Generic;

namespace UnityEngine.Pool
{
    public class ObjectPool<T> where T : class
    {
        private readonly Stack<T> _inactive;
        private readonly Func<T> _createFunc;
        private readonly Action<T> _actionOnGet;
        private readonly Action<T> _actionOnRelease;
        private readonly Action<T> _actionOnDestroy;
        private readonly bool _collectionCheck;
        private readonly int _maxSize;

        public ObjectPool(Func<T> createFunc, Action<T> actionOnGet = null, Action<T> actionOnRelease = null,
            Action<T> actionOnDestroy = null, bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000)
        {
            if (createFunc == null) throw new ArgumentNullException(nameof(createFunc));
            if (maxSize <= 0) throw new ArgumentException("Max Size must be greater than 0", nameof(maxSize));
            _inactive = new Stack<T>(defaultCapacity);
            _createFunc = createFunc;
            _actionOnGet = actionOnGet;
            _actionOnRelease = actionOnRelease;
            _actionOnDestroy = actionOnDestroy;
            _collectionCheck = collectionCheck;
            _maxSize = maxSize;
        }

        /// <summary>Takes a released object, or creates one when none is waiting, then calls actionOnGet.</summary>
        public T Get()
        {
            T element;
            if (_inactive.Count == 0)
            {
                element = _createFunc();
            }
            else
            {
                element = _inactive.Pop();
            }
            _actionOnGet?.Invoke(element);
            return element;
        }

        /// <summary>Calls actionOnRelease, then keeps the object, or destroys it when maxSize objects are waiting.</summary>
        public void Release(T element)
        {
            if (_collectionCheck && _inactive.Contains(element))
                throw new InvalidOperationException("Trying to release an object that has already been released to the pool.");

            _actionOnRelease?.Invoke(element);
            if (_inactive.Count < _maxSize)
            {
                _inactive.Push(element);
            }
            else
            {
                _actionOnDestroy?.Invoke(element);
            }
        }
    }
}
