/*
 * Internal contract for a store that reports its event Type and can be cleared.
 */
using System;

namespace Core.Events
{
    internal interface IEventStore
    {
        Type EventType { get; }
        void Clear();
    }
}
