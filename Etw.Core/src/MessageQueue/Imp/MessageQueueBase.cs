/*
 * Holds the cancellation and start-signal state shared by message queues; disposing requests
 * cancellation, and each subclass supplies the thread that watches it.
 */
using System;
using System.Threading;

namespace Etw.Core.MessageQueue.Imp
{
    abstract class MessageQueueBase: IDisposable
    {
        internal const double DelayTimeOutMilliseconds = 10;
        protected static readonly TimeSpan DelayTimeOut;
        protected readonly ManualResetEventSlim StartManualResetEventSlim;
        protected readonly CancellationTokenSource CancellationTokenSource;

        static MessageQueueBase()
        {
            // Set from the constant, so it equals 10 milliseconds.
            DelayTimeOut = TimeSpan.FromMilliseconds(DelayTimeOutMilliseconds);
        }

        protected MessageQueueBase()
        {
            StartManualResetEventSlim = new ManualResetEventSlim(false);
            CancellationTokenSource = new CancellationTokenSource();
        }

        public virtual void Dispose()
        {
            // Only requests cancellation; a subclass that overrides Dispose must call this to stop
            // its consumer thread.
            CancellationTokenSource.Cancel();
        }

        protected abstract void StartConsumerThread();
    }
}
