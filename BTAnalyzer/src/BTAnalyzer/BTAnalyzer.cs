/*
 * Plain data carriers: one pairs an event name and its JSON payload with the analyzer, tick time
 * and configuration sections that will handle it, the other pairs a sequence number with an
 * elapsed time.
 */
using Newtonsoft.Json;
using TrinityContext;
using System.Collections.Concurrent;

namespace BTAnalyzer
{
	public class AnalyzerQueueInfo
	{
		public string eventName;
		public string analyzerName;
		public string eventJsonData;
		public long eventTicks = 0;
		public BTAnalyzerYaml.AnalyzersGroup analyzerFlowConfig;
		public BTAnalyzerYaml.General analyzerGeneralConfig;
	}

	public class AnalyzerSequenceElapseTime
	{
		public int sequenceID;
		public long elapseTime;

		public AnalyzerSequenceElapseTime(int sequenceID, long elapseTime)
		{
			this.sequenceID = sequenceID;
			this.elapseTime = elapseTime;
		}
	}
}
