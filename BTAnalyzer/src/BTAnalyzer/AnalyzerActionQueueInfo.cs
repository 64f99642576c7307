/*
 * Holds one queued dump request passed from an analyzer action to its consumer.
 */
namespace BTAnalyzer
{
    public class AnalyzerActionQueueInfo
    {
        public long eventTicks = 0;
        public string ActionInfo;
        public string AnalyzerName;
        public string PRINERELFolderName;
        public ActionType actionType;
    }
}
