/*
 * Queues items from any thread and delivers them in order to a single consumer on a thread started
 * by the constructor. Publishing enqueues and sets an event; the thread dequeues and delivers
 * until the queue is empty, then resets the event and waits on it. Disposal cancels the token,
 * which ends the wait and the loop; the thread then drains what is left only if the configuration
 * asks for a flush on dispose. Exceptions thrown by the consumer are swallowed, so one failing
 * item does not stop delivery of the next.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using Etw.Core.Api.DataCollector.Generic.Configuration;
using Etw.Core.MessageQueue.API;

namespace Etw.Core.MessageQueue.Imp
{
    sealed class MessageQueueGeneric<TItem> : MessageQueueBase, IMessageQueue<TItem> where TItem : IEquatable<TItem>
    {
        private readonly ConcurrentQueue<TItem> _concurrentQueue;
        private readonly IMessageQueueDataConsumer<TItem> _dataConsumer;
        private readonly MessageQueueConfiguration _messageQueueConfiguration;
        private readonly ManualResetEventSlim _publishItemSync;

        internal MessageQueueGeneric(IMessageQueueDataConsumer<TItem> dataConsumer, MessageQueueConfiguration messageQueueConfiguration = null)
        {
            _dataConsumer = dataConsumer;
            // A null configuration falls back to the default one.
            _messageQueueConfiguration = messageQueueConfiguration ?? MessageQueueConfiguration.DefaultQueueConfiguration;
            _concurrentQueue = new ConcurrentQueue<TItem>();
            _publishItemSync = new ManualResetEventSlim(false);
            StartConsumerThread();
        }

        public void PublishItem(TItem item)
        {
            _concurrentQueue.Enqueue(item);
            // Wakes the consumer thread if it is waiting.
            _publishItemSync.Set();
        }

        public override void Dispose()
        {
            // Cancellation is requested first so the consumer thread ends its loop; that thread
            // then flushes the remaining items when the configuration asks for it.
            base.Dispose();
            _publishItemSync.Set();
            _publishItemSync.Dispose();
        }

        private void EmptyQueue()
        {
            if (_messageQueueConfiguration == null)
            {
                return;
            }
            
            // Without the flush setting, items still queued at disposal are dropped.
            if (!_messageQueueConfiguration.FlushAllEventsOnDispose)
            {
                return;
            }
            
            while (_concurrentQueue.TryDequeue(out var item))
            {
                PublishItemToConsumer(item);
            }
        }

        private void ThreadProc()
        {
            try
            {
                while (!CancellationTokenSource.IsCancellationRequested)
                {
                    if (TryDequeueItem(out var item))
                    {
                        try
                        {
                            PublishItemToConsumer(item);
                            // After a delivered item the loop tries the next one at once instead
                            // of waiting.
                            continue;
                        }
                        catch (Exception)
                        {
                            // ignored
                        }
                    }

                    // Cancellation makes Wait throw OperationCanceledException, which the outer
                    // catch absorbs to leave the loop.
                    _publishItemSync.Wait(CancellationTokenSource.Token);
                }
            }
            catch
            {
                
            }
            EmptyQueue();
        }

        protected override void StartConsumerThread()
        {
            // A new Thread is a foreground thread by default, so it keeps running until Dispose
            // cancels it.
            var thread = new Thread(ThreadProc);
            thread.Start();
        }

        private void PublishItemToConsumer(TItem item)
        {
            try
            {
                _dataConsumer.ConsumeData(item);
            }
            catch (Exception)
            {
                //ignored
            }
        }

        private bool TryDequeueItem(out TItem item)
        {
            if (!_concurrentQueue.IsEmpty)
            {
                return _concurrentQueue.TryDequeue(out item);
            }

            item = default;
            // Resetting on an empty queue makes the next Wait block until PublishItem sets the
            // event.
            _publishItemSync.Reset();
            return false;
        }
    }
}
