using System;
using System.Collections.Generic;

namespace Core.Events
{
    /// <summary>
    /// Binding for one handler of one event type; Unbind or Dispose stops the handler for good.
    /// </summary>
    public interface IEventBinding<T> : IEventBinding where T : struct
    {
    }

    /// <summary>
    /// Static bus per event type. Handlers run in the order they were bound; Raise walks a snapshot,
    /// so a handler may bind or unbind during the raise, and an unbound handler is skipped.
    /// </summary>
    public static class EventBus<T> where T : struct
    {
        private static readonly List<Binding> _bindings = new List<Binding>();

        public static IEventBinding<T> Bind(Action<T> handler)
        {
            var binding = new Binding(handler);
            _bindings.Add(binding);
            return binding;
        }

        /// <summary>
        /// Removes the first binding of this handler (delegates of the same method and target
        /// compare equal).
        /// </summary>
        public static void Unbind(Action<T> handler)
        {
            var binding = _bindings.Find(b => b.Handler == handler);
            binding?.Unbind();
        }

        public static void Raise(T evt)
        {
            var snapshot = _bindings.ToArray();
            foreach (var binding in snapshot)
            {
                if (binding.IsBound)
                    binding.Handler(evt);
            }
        }

        private sealed class Binding : IEventBinding<T>
        {
            public readonly Action<T> Handler;
            public bool IsBound { get; private set; } = true;

            public Binding(Action<T> handler) => Handler = handler;

            public void Unbind()
            {
                if (!IsBound) return;
                IsBound = false;
                _bindings.Remove(this);
            }

            public void Dispose() => Unbind();
        }
    }
}
