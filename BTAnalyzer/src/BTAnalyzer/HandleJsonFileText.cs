/*
 * Replays a JSON array of events: it resets every analyzer first, then passes each element's JSON
 * text in order to HandleJsonLine on the calling thread. If the top level is not an array, the "as
 * JArray" cast yields null and the foreach throws; that exception is caught and logged. An
 * exception partway through skips the remaining elements.
 */
using System;
using System.Collections.Concurrent;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace BTAnalyzer
{
    public class HandleJsonFileText
    {
        public void HandleJsonFileTextStart (string fileText, BTAnalyzerConfig btAnalyzerConfig, ParseEvent parseEvent, AnalyzerQueueInfo analyzerQueueInfo, TrinityContext.IServiceContext m_ServiceContext)
        {
            ResetAllAnalyzers reset = new ResetAllAnalyzers();
            try
            {
                reset.ResetAnalyzers(btAnalyzerConfig, parseEvent, analyzerQueueInfo);
                // parse this json output
                HandleJsonLineClient handleJsonLineClient = new HandleJsonLineClient();
                object array = JsonConvert.DeserializeObject(fileText);
                foreach (var item in (array as JArray))
                    handleJsonLineClient.HandleJsonLine(item.ToString(), btAnalyzerConfig, parseEvent, analyzerQueueInfo, m_ServiceContext);

            }
            catch (Exception ex)
            {
                m_ServiceContext.Logger.Error("HandleJsonFile Exception: " + ex, 0);
            }
        }
    }
}
