using Logger.Core.Log.Listener;
using WtfPlugin.Net.Api.Service.Logger;

namespace Prinerel.Data.Logger
{
    /// <summary>
    /// Forwards the Logger.Core log of a library to the logger that the plug-in host hands a
    /// service, so the library's lines land in the host's log.
    /// </summary>
    public class PrinerelLoggerProxy : ILogListener
    {
        private readonly ILogger m_Logger;

        public static ILogListener GetLogListener(ILogger logger) => new PrinerelLoggerProxy(logger);

        private PrinerelLoggerProxy(ILogger logger)
        {
            m_Logger = logger;
        }

        public void OnDebugLog(string message) => m_Logger?.Debug(message);

        public void OnTraceLog(string message) => m_Logger?.Info(message);

        public void OnErrorLog(string message) => m_Logger?.Error(message);
    }
}
