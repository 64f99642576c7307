/*
 * Sends a reset to every configured analyzer flow in list order. For each flow, the one passed-in
 * queue object is loaded with ANALYZER_RESET_EVENT, zero ticks, empty data and that flow's config,
 * then enqueued before the flow is signalled.
 */
namespace BTAnalyzer
{
    public class ResetAllAnalyzers
    {
        public void ResetAnalyzers(BTAnalyzerConfig btAnalyzerConfig, ParseEvent parseEvent, AnalyzerQueueInfo analyzerQueueInfo)
        {
            foreach (AnalyzerFlowInfo analyzerFlowInfo in btAnalyzerConfig.Config.analyzerFlowList)
            {
                analyzerQueueInfo.eventName = "ANALYZER_RESET_EVENT";
                analyzerQueueInfo.eventTicks = 0;
                analyzerQueueInfo.analyzerName = analyzerFlowInfo.analyzerFlowConfig.AnalyzerName;
                analyzerQueueInfo.eventJsonData = "";

                analyzerQueueInfo.analyzerFlowConfig = analyzerFlowInfo.analyzerFlowConfig;
                analyzerFlowInfo.flowQueue.Enqueue(analyzerQueueInfo);
                analyzerFlowInfo.queueNotEmptyEvent.Set();
                // Blocks until this flow sets its reply event, so the next flow is not reset until
                // this one answers.
                analyzerFlowInfo.queueReplyNotEmptyEvent.WaitOne();
            }
        }
    }
}
