using System;
using System.IO;
using System.Threading;
using Microsoft.Diagnostics.Tracing;
using Microsoft.Diagnostics.Tracing.Session;
using Microsoft.Diagnostics.Tracing.Parsers;

namespace BTAnalyzer
{
    public class EtwHandler
    {
        private Thread listenThread;
        private volatile TraceEventSession activeSession = null;
        private readonly Guid BTCombinedTelemetry = new Guid("c615dea3-e5e3-4009-9773-ea7b243a48fe");
        AppInit appInit = null;
        HandleJsonLineClient handleJsonLineClient = null;

        public EtwHandler(AppInit appInit, HandleJsonLineClient handleJsonLineClient)
        {
            this.appInit = appInit;
            this.handleJsonLineClient = handleJsonLineClient;
        }

        bool exitRequested = false;
        public void SetExitRequest()
        {
            exitRequested = true;
        }
        public void EtwStop()
        {
        }

        public void EtwStart()
        {
            ETWTraceEventSource eventSource = null;

            // A time suffix gives each start its own ETW session name, so it does not clash with a
            // session left over from an earlier run; a file source (-etl) keeps its file path.
            string currentSessionName = appInit.btAnalyzerConfig.Config.eventSourceType == TraceEventSourceType.FileOnly
                ? appInit.btAnalyzerConfig.Config.sessionName
                : $"{appInit.btAnalyzerConfig.Config.sessionName}_{DateTime.Now:HH_mm_ss}";

            appInit.Log(String.Format("EtwStart: sessionName={0}, eventSourceType={1}", currentSessionName, appInit.btAnalyzerConfig.Config.eventSourceType));
            using (TraceEventSession traceEventSession = new TraceEventSession(currentSessionName, null, TraceEventSessionOptions.Create))
            {
                appInit.Log("EtwStart: TraceEventSession");
                activeSession = traceEventSession;



                eventSource = new ETWTraceEventSource(currentSessionName, appInit.btAnalyzerConfig.Config.eventSourceType);
                eventSource.UnhandledEvents += EventSource_UnhandledEvents;

                DynamicTraceEventParser dynamicTraceEventParser = new DynamicTraceEventParser(eventSource);

                // The callback runs on the thread inside Process(). Stopping from here makes
                // Process() return if an event arrives after an exit is requested; the session
                // is also stopped directly by EtwStopThread.
                dynamicTraceEventParser.All += (data) =>
                {
                    if (exitRequested)
                    {
                        eventSource.StopProcessing();
                        return;
                    }
                    // The first payload field holds the JSON text. Short values are skipped
                    // because they cannot be a full event, and a missing or null first field
                    // is skipped too.
                    object o = data.PayloadNames.Length > 0 ? data.PayloadByName(data.PayloadNames[0]) : null;
                    if (o != null && o.ToString().Length > 10)
                    {
                        handleJsonLineClient.HandleJsonLine(o.ToString(), appInit.btAnalyzerConfig, appInit.parseEvent, appInit.analyzerQueueInfo, appInit.m_ServiceContext);
                    }
                };

                // The provider is enabled only after the handlers are attached, so no early events
                // arrive unhandled. Every keyword bit is set to capture all events.
                traceEventSession.EnableProvider(BTCombinedTelemetry, TraceEventLevel.Verbose, ulong.MaxValue);
                // This call blocks until StopProcessing or the session's Stop. Leaving the using
                // block then disposes the session, which stops the trace.
                eventSource.Process();
            }
            appInit.Log("EtwStart: Exit");
        }

        void EventSource_UnhandledEvents(TraceEvent data)
        {
            appInit.Log(String.Format("Unhandled Event name:{0}. Payload:{1}", data.EventName, data.PayloadValue(0)));
            appInit.Log("Unhandled Event FormattedMessage:" + data.FormattedMessage);
            appInit.Log(String.Format("Unhandled Event ProviderGuid:{0}", data.ProviderGuid));
        }

        public void EtwStartThread()
        {
            listenThread = new Thread(EtwStart);
            listenThread.Start();
        }
        public void EtwStopThread()
        {
            appInit.Log("EtwStopThread: Start");
            ResetAllAnalyzers reset = new ResetAllAnalyzers();
            // Analyzers are reset before the listener is stopped, while the ETW thread may still
            // be delivering events.
            reset.ResetAnalyzers(appInit.btAnalyzerConfig, appInit.parseEvent, appInit.analyzerQueueInfo);

            SetExitRequest();
            // Stopping the session makes Process() return even when no further events arrive.
            activeSession?.Stop(true);
            listenThread.Join();

            appInit.Log("EtwStopThread: End");
        }
    }
}
