/*
 * Sets up the shared objects that the rest of the analyzer reads through these public properties:
 * the per-event queue record, the service context with its logger, the event parser and the loaded
 * configuration. The constructor order matters: the service context is created first, because
 * logging, the library version capture, ParseEvent and BTAnalyzerConfig all take it. The
 * configuration is loaded from the command-line arguments with the fixed session name and then
 * printed.
 */
using System;
using System.Diagnostics;
using System.Collections.Concurrent;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace BTAnalyzer
{
    public class AppInit : IAppInit
    {
        public TrinityContext.IServiceContext m_ServiceContext { get; set; }
        public BTAnalyzerConfig btAnalyzerConfig { get; set; } = null;
        public ParseEvent parseEvent { get; set; } = null;
        public AnalyzerQueueInfo analyzerQueueInfo { get; set; } = null;

        String sessionName = "BTCombinedTelemetry";
        public void Log(String message)
        {
            m_ServiceContext.Logger.Debug(message, 0);
        }

        public void SetRecursiveModeFile(String message)
        {
            // The cast throws InvalidCastException if the context's logger is not an AppLogger.
            TrinityContext.AppLogger logger = (TrinityContext.AppLogger) m_ServiceContext.Logger;
            logger.SetRecursiveModeFile(message);
        }
        public AppInit(string[] args, bool isPrinerel)
        {

            analyzerQueueInfo = new AnalyzerQueueInfo();

            m_ServiceContext = new TrinityContext.AppServiceContext( isPrinerel);

            Log("=============   AppInit Started ===================================================");

            TrinityFileInfo.CaptureTrinityFileInfo(m_ServiceContext);

            parseEvent = new ParseEvent(m_ServiceContext);
            btAnalyzerConfig = new BTAnalyzerConfig(m_ServiceContext);
            btAnalyzerConfig.InitConfig(args, sessionName);
            btAnalyzerConfig.PrintConfig();

        }
    }
}
