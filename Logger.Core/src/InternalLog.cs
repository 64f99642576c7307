/*
 * Broadcasts debug, trace and error messages to every registered listener, which are kept in a
 * static thread-safe bag that only grows.
 */
using System.Collections.Concurrent;
using System.Linq;
using Logger.Core.Log.Listener;

namespace Logger.Core.Log
{
    internal static class InternalLog
    {
        private static readonly ConcurrentBag<ILogListener> LogListeners;

        static InternalLog()
        {
            LogListeners = new ConcurrentBag<ILogListener>();
        }

        internal static void AddLogListener(ILogListener logListener)
        {
            LogListeners.Add(logListener);
        }

        internal static void LogDebug(string message)
        {
            // ToList takes a snapshot of the bag, so listeners run in no set order, a listener
            // added twice is called twice, and a listener that throws stops the ones after it.
            LogListeners.ToList().ForEach(logListener => logListener.OnDebugLog(message));
        }

        internal static void LogTrace(string message)
        {
            LogListeners.ToList().ForEach(logListener => logListener.OnTraceLog(message));
        }

        internal static void LogError(string message)
        {
            LogListeners.ToList().ForEach(logListener => logListener.OnErrorLog(message));
        }
    }
}
