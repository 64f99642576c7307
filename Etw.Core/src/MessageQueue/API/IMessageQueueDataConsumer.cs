/*
 * Receives queue items one at a time and is contravariant in the item type.
 */
namespace Etw.Core.MessageQueue.API
{
    public interface IMessageQueueDataConsumer<in TItem>
    {
        void ConsumeData(TItem item);
    }
}
