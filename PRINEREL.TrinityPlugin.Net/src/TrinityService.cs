/*
 * Runs a real-time ETW session for a single non-manifest provider and passes each event's JSON
 * text, along with analyzer state held by the app-init object, to a JSON-line handler.
 * StartCollecting builds the collector lazily and registers this service as its consumer. The
 * collector then calls ConsumeData, which filters by provider GUID and passes the event to
 * HandleHciTrinityData for decoding, checking and hand-off. StopCollecting tears the collector
 * down only while the active flag is set. Dispose also stops the analyzer flow and action threads.
 * The collector reference and the active flag are read and written under a lock on the instance.
 */
using BTAnalyzer;
using Etw.Core.Api.DataCollector.Factory;
using Etw.Core.Api.DataCollector.Generic.Configuration;
using Etw.Core.Api.DataCollector.RealTime;
using Etw.Core.Api.DataCollector.RealTime.Consumer;
using Etw.Core.Api.DataCollector.RealTime.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Prinerel.Data.Message;
using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Attributes;
using WtfPlugin.Net.Api.Service.Context;

namespace PRINEREL.TrinityPlugin.Net
{
    [ServiceBinding("TrinityService")]
    public class TrinityService : IWtfService, IRealTimeDataConsumer
    {
        // Private variable to track whether data collection is actively occurring
        bool isTrinityCollectingActive = false;

        // Private variables to hold references to various services and state
        private static readonly Guid HciTrinityEtwGuid = Guid.Parse("c615dea3-e5e3-4009-9773-ea7b243a48fe");
        /// <summary>
        /// Null means no session exists; StartCollectingImpl uses that as its signal to build a new
        /// one, and both stop paths and the start failure path set it back to null.
        /// </summary>
        private IRealTimeDataCollector? m_RealTimeDataCollector;
        private IAppInit? m_AppInit = null;
        private IHandleJsonLineClient? m_HandleJsonLineClient = null;
        private IDataCollectorFactory? m_DataCollectorFactory;
        private IServiceContext? m_ServiceContext = null;
        private string lockEvent = string.Empty;

        // Constructor for dependency injection
        public TrinityService() : this(new AppInit(new string[0], true), new HandleJsonLineClient(), DataCollectorFactory.CreateNew())
        {
        }

        // Internal constructor for initializing dependencies
        internal TrinityService(IAppInit appInit, IHandleJsonLineClient handleJsonLineClient, IDataCollectorFactory dataCollectorFactory)
        {
            m_AppInit = appInit;
            m_HandleJsonLineClient = handleJsonLineClient;
            m_DataCollectorFactory = dataCollectorFactory;
        }

        // Dispose method to clean up resources
        public void Dispose()
        {
            // The collector is stopped before it is disposed and then cleared, so a later start
            // builds a fresh session instead of reusing a disposed one.
            m_RealTimeDataCollector?.StopCollecting();
            m_RealTimeDataCollector?.Dispose();
            m_RealTimeDataCollector = null;
            // The analyzer's worker threads are foreground threads: they would keep the host alive.
            foreach (AnalyzerFlowInfo analyzerFlowInfo in m_AppInit!.btAnalyzerConfig.Config.analyzerFlowList)
            {
                analyzerFlowInfo.analyzerFlowThread.StopAnalyzerFlowThread();
            }
            m_AppInit.btAnalyzerConfig.Config.analyzerActionThread.StopAnalyzerActionThread();
        }

        // Method called when the service is bound and initialized
        public void OnServiceBind(IServiceContext serviceContext)
        {
            m_ServiceContext = serviceContext;
            m_ServiceContext?.Logger.Debug("Init", 0);
        }

        // Method to handle incoming real-time data events
        public void ConsumeData(IRealTimeData data)
        {
            // Events from any other provider are ignored.
            if (data.ProviderGuid == HciTrinityEtwGuid)
            {
                HandleHciTrinityData(data);
            }
        }

        // Endpoint to start collecting HCI Trinity data
        [ServiceEndPointUrl("StartCollecting")]
        public OperationMessage StartCollecting()
        {
            m_ServiceContext?.Logger.Info("StartCollecting", 0);
            return StartCollectingImpl();
        }

        // Endpoint to stop collecting HCI Trinity data
        [ServiceEndPointUrl("StopCollecting")]
        public OperationMessage StopCollecting()
        {
            StopCollectingImpl();
            // Success is reported whether or not a session was running.
            return new OperationMessage { ErrorCode = 0, Message = "Success", Result = true };
        }

        // Implementation of the start collecting functionality
        public OperationMessage StartCollectingImpl()
        {
            lock (this)
            {
                try
                {
                    // A repeated start while a collector exists creates no second session and
                    // still reports success.
                    if (m_RealTimeDataCollector == null)
                    {
                        m_ServiceContext?.Logger.Info("called Hci Trinity service m_RealTimeDataCollector.StartCollecting ()", 0);
                        var realTimeDataConfiguration = GetRealTimeDataConfiguration();
                        m_RealTimeDataCollector = m_DataCollectorFactory?.GetRealTimeDataCollector(realTimeDataConfiguration);
                        m_RealTimeDataCollector?.StartCollecting(this);
                        // The flag is set only after StartCollecting returns, so an exception
                        // thrown earlier leaves it false.
                        isTrinityCollectingActive = true;
                    }

                    return new OperationMessage { Message = "Wifi Hci Trinity start collecting successfully", Result = true };
                }
                catch (Exception e)
                {
                    m_ServiceContext?.Logger.Error("Failed to start collecting", 0);
                    m_ServiceContext?.Logger.Error(e.Message, 0);
                    // The catch disposes any partly created collector and clears the field, so the
                    // next start call retries from scratch.
                    m_RealTimeDataCollector?.Dispose();
                    m_RealTimeDataCollector = null;
                    return new OperationMessage { Message = "Failed to start collecting", Result = false };
                }
            }
        }

        // Endpoint to check if the collection is started
        [ServiceEndPointUrl("IsTrinityCollectingStarted")]
        private OperationMessage IsTrinityCollectingStarted()
        {
            var isCollectingStarted = false;
            // Taking the lock keeps this read in step with the writers in StartCollectingImpl and
            // StopCollectingImpl.
            lock (this)
            {
                isCollectingStarted = isTrinityCollectingActive;
            }
            return new OperationMessage { Message = isCollectingStarted ? "true" : "false", Result = true };
        }

        // Method to handle events from HCI Trinity data
        private void HandleHciTrinityData(IRealTimeData evt)
        {
            lock (this)
            {
                // The payload is decoded as UTF-16, and trailing NUL characters are trimmed so a
                // string terminator does not end up in the JSON text.
                string eventLog = Encoding.Unicode.GetString(evt.Data).TrimEnd('\0');

                // Only text that begins with the ProviderGuid key and mentions EventName is
                // forwarded. For example, {"ProviderGuid":"…","EventName":"X"} passes, while plain
                // text or JSON starting with another key is dropped.
                if (eventLog.Contains("EventName") && eventLog.StartsWith("{\"ProviderGuid\""))
                {
                    try
                    {
                        // Because this runs inside the lock, handler calls are serialized.
                        // Exceptions are logged and swallowed, so one bad line does not break the
                        // consumer callback for later events.
                        m_HandleJsonLineClient!.HandleJsonLine(eventLog, m_AppInit!.btAnalyzerConfig, m_AppInit.parseEvent, m_AppInit.analyzerQueueInfo, m_AppInit.m_ServiceContext);
                    }
                    catch (Exception e)
                    {
                        m_ServiceContext?.Logger.Error("Exception in HandleJsonLine: " + e.Message, 0);
                    }
                }
            }
        }

        // Helper method to create and return the real-time data collection configuration
        private static RealTimeDataConfiguration GetRealTimeDataConfiguration()
        {
            var realTimeDataConfiguration = new RealTimeDataConfiguration();
            // The 10 ms flush time, together with the 0.5 MB flush threshold and 1 MB session
            // buffer below, keeps events flowing to the consumer with little delay.
            realTimeDataConfiguration.SessionConfiguration.BufferFlushTime = TimeSpan.FromMilliseconds(10);
            // The timestamp suffix down to milliseconds gives each session a distinct name, for
            // example prinerel-trintiy_03_14_2024_09_05_07_123.
            realTimeDataConfiguration.SessionConfiguration.SessionName = "prinerel-trintiy_" + $"{DateTime.Now:MM_dd_yyyy_HH_mm_ss_fff}";
            realTimeDataConfiguration.SessionConfiguration.FlushBufferMB = 0.5d;
            realTimeDataConfiguration.SessionConfiguration.SessionBufferMB = 1;
            // Events still queued when the collector is disposed are not delivered, so stopping
            // drops anything pending.
            realTimeDataConfiguration.QueueConfiguration.FlushAllEventsOnDispose = false;
            // An empty EventsToIgnore list means every event ID from the provider is delivered.
            realTimeDataConfiguration.ProvidersConfiguration = new List<ProviderConfiguration>
            {
                new NonManifestProviderConfiguration { EventsToIgnore = Enumerable.Empty<int>(), ProviderId = HciTrinityEtwGuid }
            };
            return realTimeDataConfiguration;
        }

        // Implementation of the stop collecting functionality
        private void StopCollectingImpl()
        {
            // The flag is read through the endpoint method, which takes the lock and returns the
            // flag as the string "true" or "false".
            if (IsTrinityCollectingStarted().Message == "true")
            {
                m_RealTimeDataCollector?.StopCollecting();
                m_RealTimeDataCollector?.Dispose();
                m_RealTimeDataCollector = null;
                lock (this)
                {
                    // The flag is cleared only after the collector is released, so a status check
                    // during teardown still reports that collection is active.
                    isTrinityCollectingActive = false;
                }
            }
        }
    }
}
