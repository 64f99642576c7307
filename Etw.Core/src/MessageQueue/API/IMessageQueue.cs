/*
 * Accepts published items and is contravariant, so a queue of a base type can stand in for one of
 * a derived type.
 */
using System;

namespace Etw.Core.MessageQueue.API
{
    public interface IMessageQueue<in TItem> : IDisposable where TItem : IEquatable<TItem>
    {
        void PublishItem(TItem item);
    }
}
