/*
 * Routes each event line to the analyzer flows configured for its event name. HandleJsonLine works
 * synchronously: for each flow it fills the shared AnalyzerQueueInfo, queues it, signals the flow
 * and waits for its reply. QueueJsonLine and JsonLineThread add a producer/consumer path, where
 * callers queue lines under a lock and one worker thread drains them through HandleJsonLine.
 * StartHandleJsonLineThread must run before QueueJsonLine or StopHandleJsonLineThread, because it
 * creates the queue, the event and the thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Collections.Concurrent;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace BTAnalyzer
{
    /// <summary>
    /// Holds the arguments of one deferred HandleJsonLine call.
    /// </summary>
    public class JsonLineQueueInfo
    {
        public string payload;
        public IBTAnalyzerConfig btAnalyzerConfig;
        public IParseEvent parseEvent;
        public AnalyzerQueueInfo analyzerQueueInfo;
        public TrinityContext.IServiceContext m_ServiceContext;
    }

    public class HandleJsonLineClient : IHandleJsonLineClient
    {
        bool ExitThread = false;
        Thread listenThread;
        Queue<JsonLineQueueInfo> jsonLineQueue;
        AutoResetEvent jsonLineQueueNotEmptyEvent;
        TrinityContext.IServiceContext m_ServiceContext;


        /// <summary>
        /// Payloads under 50 characters are dropped as fragments, a parse exception is logged and
        /// drops the line, and an event name with no configured flows does nothing.
        /// </summary>
        public void HandleJsonLine(string payload, IBTAnalyzerConfig btAnalyzerConfig, IParseEvent parseEvent, AnalyzerQueueInfo analyzerQueueInfo, TrinityContext.IServiceContext m_ServiceContext )
        {
            string eventJsonData = "";
            long eventTime = 0;
            string eventName = "";

            // when receive invalid JSON line, payload could be length of 1 or length of 2
            // Example payload {instance: trinity/Heartbeat, priority: 3, schemaV:    17, partB_U:  {CorrelationId: , Flags: 257, Message : Debug Data, Guid: 631e6cd2-37cf-5e48-dfe8-879d2907b095}, partB_ext : {, part C : {}},partC : {}}
            // Payload  length of 1: {
            // payload length of two:  data

            if (payload.Length < 50)
            {
                return;
            }

            try
            {
                eventName = parseEvent.ParseEventCheck(payload, ref eventTime, ref eventJsonData, btAnalyzerConfig.Config.overrideFilters, btAnalyzerConfig.Config.realtime);
            }
            catch (Exception ex)
            {
                m_ServiceContext.Logger.Debug("HandleJsonLine: Exception caught during ParseEventCheck " + ex, 0);
                return;
            }
            List<AnalyzerFlowInfo> analyzerFlows = null;
            if (btAnalyzerConfig.Config.analyzerEvents.TryGetValue(eventName, out analyzerFlows))
            {
                foreach (AnalyzerFlowInfo analyzerFlow in analyzerFlows)
                {
                    // The same AnalyzerQueueInfo object is overwritten for every flow. The reply
                    // wait below ensures the previous flow has answered before its fields change.
                    analyzerQueueInfo.eventName = eventName;
                    analyzerQueueInfo.eventTicks = eventTime;
                    analyzerQueueInfo.analyzerName = analyzerFlow.analyzerFlowConfig.AnalyzerName;
                    analyzerQueueInfo.eventJsonData = eventJsonData;
                    analyzerQueueInfo.analyzerFlowConfig = analyzerFlow.analyzerFlowConfig;
                    analyzerQueueInfo.analyzerGeneralConfig = btAnalyzerConfig.Config.btAnalyzer.General;

                    analyzerFlow.flowQueue.Enqueue(analyzerQueueInfo);
                    analyzerFlow.queueNotEmptyEvent.Set();

                    // Blocks with no timeout until the flow signals its reply, so flows handle one
                    // event strictly one after another.
                    analyzerFlow.queueReplyNotEmptyEvent.WaitOne();
                }

            }
        }

        public void QueueJsonLine(string payload, IBTAnalyzerConfig btAnalyzerConfig, IParseEvent parseEvent, AnalyzerQueueInfo analyzerQueueInfo, TrinityContext.IServiceContext m_ServiceContext)
        {
            JsonLineQueueInfo queueInfo = new JsonLineQueueInfo();

            queueInfo.payload = payload;
            queueInfo.btAnalyzerConfig = btAnalyzerConfig;
            queueInfo.parseEvent = parseEvent;
            queueInfo.analyzerQueueInfo = analyzerQueueInfo;
            queueInfo.m_ServiceContext = m_ServiceContext;
            // Queue<T> is not thread-safe, so every access to it is made under a lock on the queue.
            lock (jsonLineQueue)
                jsonLineQueue.Enqueue(queueInfo);
            jsonLineQueueNotEmptyEvent.Set();
        }

        /// <summary>
        /// An AutoResetEvent can fold several Set calls into one wake-up, so the inner loop drains
        /// the whole queue each time. HandleJsonLine runs outside the lock so producers are not
        /// blocked. The exit flag is checked only after draining, so lines queued before stopping
        /// are still handled.
        /// </summary>
        private void JsonLineThread()
        {
            while (true)
            {
                jsonLineQueueNotEmptyEvent.WaitOne();
                while (true)
                {
                    JsonLineQueueInfo queueInfo;
                    lock (jsonLineQueue)
                    {
                        if (jsonLineQueue.Count == 0)
                            break;
                        queueInfo = jsonLineQueue.Dequeue();
                    }
                    HandleJsonLine(queueInfo.payload, queueInfo.btAnalyzerConfig, queueInfo.parseEvent, queueInfo.analyzerQueueInfo, queueInfo.m_ServiceContext);
                }
                if (ExitThread)
                    return;
            }
        }
        public void StartHandleJsonLineThread(TrinityContext.IServiceContext m_ServiceContext)
        {
            this.m_ServiceContext= m_ServiceContext;
            jsonLineQueue = new Queue<JsonLineQueueInfo>();
            jsonLineQueueNotEmptyEvent = new AutoResetEvent(false);
            listenThread = new Thread(JsonLineThread);
            listenThread.Start();
        }

        public void StopHandleJsonLineThread()
        {
            m_ServiceContext.Logger.Info("StopHandleJsonLineThread: Start",0);
            // The flag is set before the wake-up signal, so the thread sees it after its final
            // drain.
            ExitThread = true;
            jsonLineQueueNotEmptyEvent.Set();  // wake up the thread to let it exit
            listenThread.Join();
            m_ServiceContext.Logger.Info("StopHandleJsonLineThread: Stop",0);
         }

    }
}
