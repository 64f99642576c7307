/*
 * Lets callers outside the assembly register listeners with the internal logger.
 */
using Logger.Core.Log.Listener;

namespace Logger.Core.Log
{
    public static class LoggerHost
    {
        public static void AddLogListener(ILogListener logListener)
        {
            InternalLog.AddLogListener(logListener);
        }
    }
}
