/*
 * Reads a whole JSON file into memory and passes its text to HandleJsonFileText on the calling
 * thread. Any exception, such as a missing file, is logged as an error and not rethrown.
 */
using System;
using System.IO;


namespace BTAnalyzer
{
    public class HandleJsonFileClient
    {
        public void HandleJsonFile(string filename, BTAnalyzerConfig btAnalyzerConfig, ParseEvent parseEvent, AnalyzerQueueInfo analyzerQueueInfo, TrinityContext.IServiceContext m_ServiceContext)
        {
            try
            {
                String fileText = File.ReadAllText(filename);
                HandleJsonFileText handle = new HandleJsonFileText();
                handle.HandleJsonFileTextStart(fileText, btAnalyzerConfig, parseEvent, analyzerQueueInfo, m_ServiceContext);

            }
            catch (Exception ex)
            {
                m_ServiceContext.Logger.Error("HandleJsonFile Exception: " + ex, 0);
            }
        }
    }
}
