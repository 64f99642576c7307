using System;
using System.IO;

namespace BTAnalyzer
{
    /// <summary>
    /// Hands the switches to AppInit, which reads them and the configuration files and starts the
    /// analyzer threads, runs the chosen source through the analyzers, then stops the threads.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            AppInit appInit = new AppInit(args, false);
            Configuration config = appInit.btAnalyzerConfig.Config;
            HandleJsonLineClient handleJsonLineClient = new HandleJsonLineClient();

            if (config.jsonfile)
            {
                new HandleJsonFileClient().HandleJsonFile(config.sessionName, appInit.btAnalyzerConfig, appInit.parseEvent, appInit.analyzerQueueInfo, appInit.m_ServiceContext);
            }
            else if (config.jsonfile_recursive_dir != null)
            {
                foreach (string file in Directory.GetFiles(config.jsonfile_recursive_dir, "*.json", SearchOption.AllDirectories))
                {
                    appInit.SetRecursiveModeFile(file);
                    new HandleJsonFileClient().HandleJsonFile(file, appInit.btAnalyzerConfig, appInit.parseEvent, appInit.analyzerQueueInfo, appInit.m_ServiceContext);
                }
            }
            else if (config.textfile)
            {
                // A text file holds one JSON event per line.
                handleJsonLineClient.StartHandleJsonLineThread(appInit.m_ServiceContext);
                foreach (string line in File.ReadLines(config.sessionName))
                {
                    handleJsonLineClient.QueueJsonLine(line, appInit.btAnalyzerConfig, appInit.parseEvent, appInit.analyzerQueueInfo, appInit.m_ServiceContext);
                }
                handleJsonLineClient.StopHandleJsonLineThread();
            }
            else if (config.realtime)
            {
                EtwHandler etwHandler = new EtwHandler(appInit, handleJsonLineClient);
                etwHandler.EtwStartThread();
                Console.ReadLine();
                etwHandler.EtwStopThread();
            }
            else if (!config.S3HciLogs && !config.S3DumpLogs)
            {
                // -etl: the file is read to its end.
                new EtwHandler(appInit, handleJsonLineClient).EtwStart();
            }
            // -S3HciLogs / -S3DumpLogs: no code fetches the S3 logs, so nothing is analysed.

            foreach (AnalyzerFlowInfo analyzerFlowInfo in config.analyzerFlowList)
            {
                analyzerFlowInfo.analyzerFlowThread.StopAnalyzerFlowThread();
            }
            config.analyzerActionThread.StopAnalyzerActionThread();
        }
    }
}
