/*
 * Carries one flag telling whether data is flushed on dispose.
 */
namespace Etw.Core.MessageQueue.Imp
{
    class MessageQueueData
    {
        internal bool FlushDataOnDispose { get; set; }
    }
}
