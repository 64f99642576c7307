/*
 * Collects ETW events live and publishes each matching one to a message queue as RealTimeData. The
 * constructor sorts the distinct provider configurations into three groups: plain GUID providers,
 * manifest providers, and custom-manifest providers with their ignored event ids. Each time the
 * base class builds a session, a new real-time session and source are created, and one handler is
 * attached for each non-empty group. Process on that source keeps the base task busy until it
 * returns. Handlers publish only events from their own group's providers and swallow publishing
 * errors, and stopping disposes the queue before the base class tears down the session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Etw.Core.Api.DataCollector.Generic.Configuration;
using Etw.Core.Api.DataCollector.RealTime.Data;
using Etw.Core.DataCollector.EtwApiImp.Base;
using Etw.Core.DataCollector.EtwApiImp.RealTime.Data;
using Etw.Core.MessageQueue.API;

namespace Etw.Core.DataCollector.EtwApiImp.RealTime.Proxy.Collector
{
    internal class RealTimeDataCollectorProxy : DataCollectorBase, IRealTimeDataCollectorProxy
    {
        private readonly IList<Guid> m_NonManifestProviders;
        private readonly IList<Guid> m_ManifestProviders;
        /// <summary>
        /// Maps each custom-manifest provider to its ignored event ids; a null value means that
        /// nothing is filtered.
        /// </summary>
        private readonly IDictionary<Guid, IEnumerable<int>> m_ManifestCustomFileProvidersMap;

        /// <summary>
        /// Owned by this collector: both StopCollecting and OnDisposing dispose it.
        /// </summary>
        private readonly IMessageQueue<IRealTimeData> m_MessageQueue;

        internal RealTimeDataCollectorProxy(RealTimeDataConfiguration realTimeDataConfiguration, IMessageQueue<IRealTimeData> messageQueue) : base(realTimeDataConfiguration)
        {
            ValidateDataAndThrowIfError(messageQueue);

            m_MessageQueue = messageQueue;
            // The two lists are split by configuration type, NonManifestProviderConfiguration or
            // ManifestProviderConfiguration.
            m_NonManifestProviders = GenericDataConfiguration.ProvidersConfiguration.Distinct().Where(providerConfig => providerConfig is NonManifestProviderConfiguration).Select(providerConfig => providerConfig.ProviderId).ToList();
            m_ManifestProviders = GenericDataConfiguration.ProvidersConfiguration.Distinct().Where(providerConfig => providerConfig is ManifestProviderConfiguration).Select(providerConfig => providerConfig.ProviderId).ToList();
            // Only configurations whose manifest file exists at construction enter the map, and
            // two such entries with the same provider id make ToDictionary throw.
            m_ManifestCustomFileProvidersMap = GenericDataConfiguration.ProvidersConfiguration.Distinct().Where(IsCustomManifestBasedConfig).ToDictionary(providerConfig => providerConfig.ProviderId, providerConfig => providerConfig.EventsToIgnore);
        }

        public void StartCollecting()
        {
            Start();
        }

        public void StopCollecting()
        {
            // The queue is disposed first; the base Stop then disposes the session and source and
            // calls OnDisposing.
            using (m_MessageQueue)
            { }

            Stop();
        }

        protected override void CreateTraceEventSession()
        {
            // No file name is given, so events are delivered live, and the source below opens the
            // session by its name.
            TraceEventSession = new Microsoft.Diagnostics.Tracing.Session.TraceEventSession(GenericDataConfiguration.SessionConfiguration.SessionName, Microsoft.Diagnostics.Tracing.Session.TraceEventSessionOptions.Create)
                                {
                                    CpuSampleIntervalMSec = 0.125f,
                                    CircularBufferMB = GenericDataConfiguration.SessionConfiguration.CircularBufferMB,
                                    BufferQuantumKB = GenericDataConfiguration.SessionConfiguration.FlushBufferKB,
                                    BufferSizeMB = GenericDataConfiguration.SessionConfiguration.SessionBufferMB,
                                    EnableProviderTimeoutMSec = 0
                                };
            EtwTraceEventSource = new Microsoft.Diagnostics.Tracing.ETWTraceEventSource(GenericDataConfiguration.SessionConfiguration.SessionName, Microsoft.Diagnostics.Tracing.TraceEventSourceType.Session);
            // Handlers are bound again on every pass, because each pass creates a new source.
            SetEtwTraceEventSourceAndBindToEvents();
        }

        protected override void OnDisposing()
        {
            // Detaches the same handlers that SetEtwTraceEventSourceAndBindToEvents attached,
            // under the same non-empty checks.
            if (EtwTraceEventSource != null)
            {
                if (m_NonManifestProviders.Any())
                {
                    EtwTraceEventSource.AllEvents -= EtwTraceEventSourceOnAllEvents;
                }

                if (m_ManifestProviders.Any())
                {
                    EtwTraceEventSource.Dynamic.All -= DynamicEtwTraceEventSourceOnAllEvents;
                }
            }

            if (DynamicTraceEventParser != null)
            {
                DynamicTraceEventParser.All -= CustomManifestEtwTraceEventSourceOnAllEvents;
            }

            using (m_MessageQueue)
            { }
        }

        protected override bool ProcessData()
        {
            // Process blocks while events arrive; a true result makes the base loop start another
            // pass with a new session.
            return EtwTraceEventSource.Process();
        }

        private void SetEtwTraceEventSourceAndBindToEvents()
        {
            if (m_NonManifestProviders.Any())
            {
                EtwTraceEventSource.AllEvents += EtwTraceEventSourceOnAllEvents;
            }

            if (m_ManifestProviders.Any())
            {
                EtwTraceEventSource.Dynamic.All += DynamicEtwTraceEventSourceOnAllEvents;
            }

            // The custom manifest parser is made here for the current source, so that its handler
            // is attached before the base class registers the manifests with it.
            if (m_ManifestCustomFileProvidersMap.Any())
            {
                DynamicTraceEventParser = new Microsoft.Diagnostics.Tracing.Parsers.DynamicTraceEventParser(EtwTraceEventSource);
                DynamicTraceEventParser.All += CustomManifestEtwTraceEventSourceOnAllEvents;
            }
        }

        private void EtwTraceEventSourceOnAllEvents(Microsoft.Diagnostics.Tracing.TraceEvent traceEvent)
        {
            // Publishing is limited to GUIDs from the plain list, whatever else reaches AllEvents.
            if(!m_NonManifestProviders.Contains(traceEvent.ProviderGuid))
            {
                return;
            }

            try
            {
                // A publishing error is swallowed so that one failure does not stop processing of
                // the stream.
                m_MessageQueue.PublishItem(new RealTimeData(traceEvent));
            }
            catch (Exception)
            {
                // ignored
            }
        }
        
        private void DynamicEtwTraceEventSourceOnAllEvents(Microsoft.Diagnostics.Tracing.TraceEvent traceEvent)
        {
            if(!m_ManifestProviders.Contains(traceEvent.ProviderGuid))
            {
                return;
            }

            try
            {
                m_MessageQueue.PublishItem(new RealTimeData(traceEvent));
            }
            catch (Exception)
            {
                // ignored
            }
        }

        private void CustomManifestEtwTraceEventSourceOnAllEvents(Microsoft.Diagnostics.Tracing.TraceEvent traceEvent)
        {
            if(!m_ManifestCustomFileProvidersMap.ContainsKey(traceEvent.ProviderGuid))
            {
                return;
            }

            try
            {
                // For example, with ignored ids {42, 43}, event 42 from that provider is dropped
                // and event 44 is published.
                var filterData = m_ManifestCustomFileProvidersMap[traceEvent.ProviderGuid];
                if (filterData != null && filterData.Contains((int)traceEvent.ID))
                {
                    return;
                }
                m_MessageQueue.PublishItem(new RealTimeData(traceEvent));
            }
            catch (Exception)
            {
                // ignored
            }
        }

        private static void ValidateDataAndThrowIfError(IMessageQueue<IRealTimeData> messageQueue)
        {
            // This check runs after the base constructor, so the configuration has already been
            // validated by then.
            if (messageQueue == null)
            {
                throw new ArgumentException("messageQueue can not be null.");
            }
        }
    }
}
