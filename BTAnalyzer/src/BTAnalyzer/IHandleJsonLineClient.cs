/*
 * Contract for handling JSON event lines, either directly or by queueing them, with start and stop
 * calls for the handling thread. Each handler call receives the config, parser, queue item and
 * service context it works with.
 */
using System.Collections.Concurrent;
using TrinityContext;

namespace BTAnalyzer
{
    public interface IHandleJsonLineClient
    {
        void HandleJsonLine(string payload, IBTAnalyzerConfig btAnalyzerConfig, IParseEvent parseEvent, AnalyzerQueueInfo analyzerQueueInfo, IServiceContext m_ServiceContext);
        void QueueJsonLine(string payload, IBTAnalyzerConfig btAnalyzerConfig, IParseEvent parseEvent, AnalyzerQueueInfo analyzerQueueInfo, IServiceContext m_ServiceContext);
        void StartHandleJsonLineThread(IServiceContext m_ServiceContext);
        void StopHandleJsonLineThread();
    }
}
