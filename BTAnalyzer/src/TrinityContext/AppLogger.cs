/*
 * Writes timestamped lines to a log file and, outside PRINEREL mode, echoes them to the console.
 * The constructor opens the main file; SetRecursiveMode then opens a second CSV writer, after
 * which Debug, Info and Error produce no output and only DebugRecursiveMode writes, prefixing each
 * row with the name given to SetRecursiveModeFile. A message is written when the configured level
 * is at or below that message's level. Both writers flush after every line.
 */
using System;
using System.Diagnostics.Eventing;
using System.Globalization;
using System.IO;

namespace TrinityContext
{
   public class AppLogger : ILogger
    {
       /// <summary>
       /// In PRINEREL mode the log name gets a timestamp suffix, so each run creates its own file
       /// instead of overwriting the previous one.
       /// </summary>
       private readonly string PRINEREL_APP_LOG_NAME = "C:\\OSData\\SystemData\\Temp\\PRINEREL2G\\Temp\\trinityService";
	   private readonly string APP_LOG_NAME = "BTAnalyzer.log";
       private readonly string APP_LOG_NAME_RECURSIVE = "BTAnalyzerRecursive.csv";

	   private string recursiveFileName = "";

	   private StreamWriter m_streamWriter;
	   private StreamWriter m_streamWriterRecursive = null;
		
	   /// <summary>
	   /// Debug messages are written until SetLogLevel changes this.
	   /// </summary>
	   private LogLevel m_logLevel = LogLevel.LOGLEVEL_DEBUG;

	   private bool isPRINEREL;
	   private bool m_isRecursiveMode;

	   public void SetLogLevel(LogLevel log_level)
	   {
		   m_logLevel = log_level;
	   }


        public AppLogger(bool isPRINEREL)
        {	
			string logFileName;
			if (isPRINEREL)
				logFileName = string.Format("{0}_{1:MM_dd_yyyy_HH_mm_ss_fff}.log", PRINEREL_APP_LOG_NAME, DateTime.Now);
			else
				logFileName = APP_LOG_NAME;

			// CreateText truncates any existing file, so in non-PRINEREL mode each run replaces the
			// previous BTAnalyzer.log.
			m_streamWriter = File.CreateText(logFileName);
			this.isPRINEREL = isPRINEREL;
			m_isRecursiveMode = false;
		}

		public bool isRecursiveMode()
		{
			return m_isRecursiveMode;
		}

		public void SetRecursiveModeFile(string fileName)
		{
			recursiveFileName = fileName;
		}

		public void SetRecursiveMode(string dirName)
		{
			m_isRecursiveMode = true;
			// The CSV name is fixed and relative to the working directory; dirName is only echoed
			// to the console.
			m_streamWriterRecursive = File.CreateText(APP_LOG_NAME_RECURSIVE);
			Console.WriteLine("SetRecursiveMode Directory:" + dirName);
			// The header row is written without the file-name prefix that later rows carry.
			DebugRecursiveMode("FileName, AnalyzerName, EventName, EventTime, isPrinerelGreaterOnly, isPrinerel, ElapsedMillisecondsTicks, MinTime, MaxTime",false, false);
		}

		public void DebugRecursiveMode(string message, bool isDumpPRINEREL = false, bool addFileName = true)
		{
			// Calls made before SetRecursiveMode are ignored, so the still-null recursive writer
			// is never touched.
			if (m_isRecursiveMode)
			{
				if (addFileName)
					m_streamWriterRecursive.WriteLine(recursiveFileName + "," + message);
				else
					m_streamWriterRecursive.WriteLine(message);

				m_streamWriterRecursive.Flush();

				if (isDumpPRINEREL)
				{
					Console.WriteLine("PRINEREL = TRUE --->  " + recursiveFileName + "," + message);
				}
			}
		}

		public void Debug(string message, int callStackDepth = 0)
		{
			if (m_logLevel <= LogLevel.LOGLEVEL_DEBUG)
			{
				WriteLog(message);
			}
   
		}
        public void Error(string message, int callStackDepth = 0)
		{
			// Errors are written at every log level.
			WriteLog(message);
		}
        public void Error(Exception exception)
		{
			Error(exception.ToString());
		}

		public void Info(string message, int callStackDepth = 0)
		{
			if (m_logLevel <= LogLevel.LOGLEVEL_INFO)
			{
				WriteLog(message);
			}
		}

		private void WriteLog(string message)
		{
			// Once recursive mode is on, the main log receives nothing further.
			if (!m_isRecursiveMode)
			{
				string logMessage = string.Format("{0}: {1}", DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture), message);

				// In PRINEREL mode output goes only to the file, never the console.
				if (!isPRINEREL)
				{
					Console.WriteLine(logMessage);
				}
				m_streamWriter.WriteLine(logMessage);
				m_streamWriter.Flush();
			}
		}
	}
}
