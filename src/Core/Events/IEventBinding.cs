/*
 * Contract for an event binding that reports whether it is bound and can be unbound or disposed.
 */
using System;

namespace Core.Events
{
    public interface IEventBinding : IDisposable
    {
        bool IsBound { get; }
        void Unbind();
    }
}
