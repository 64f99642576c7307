/*
 * Builds the run's Configuration from command-line flags and three JSON files found next to the
 * executable, and starts the worker threads. InitConfig first picks the event source (a file mode
 * or realtime) and the log level. It then loads the filter override and analyzer settings, creates
 * one shared AnalyzerActionThreadClass, and starts one AnalyzerFlowThreadClass per analyzer group.
 * It finally fills analyzerEvents, which maps each event name to the flows that listen for it.
 * PrintConfig is meaningful only after InitConfig.
 */
using BTAnalyzerYaml;
using Microsoft.Diagnostics.Tracing;
using Microsoft.Diagnostics.Tracing.Analysis;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using TrinityContext;

namespace BTAnalyzer
{

    /// <summary>
    /// Per-analyzer bundle that is handed to that analyzer's flow thread: its settings, its input
    /// queue and events, and the action queue it feeds.
    /// </summary>
    public class AnalyzerFlowInfo
    {
        static IServiceContext m_ServiceContext;
        public string analyzerName;
        public BTAnalyzerYaml.AnalyzersGroup analyzerFlowConfig;  //Need to keep to be used by the AnalyzerFlow
        public string BTEventConfigJson;
        /// <summary>
        /// InitConfig replaces this initial instance with one whose thread it has already started.
        /// </summary>
        public AnalyzerFlowThreadClass analyzerFlowThread = new AnalyzerFlowThreadClass(m_ServiceContext);
        public Queue<AnalyzerQueueInfo> flowQueue = new Queue<AnalyzerQueueInfo>();
        public AutoResetEvent queueNotEmptyEvent = new AutoResetEvent(false);
        //Event to indicate that the analyzer flow thread has replied to 
        //the traceEventThread calling dispatchEventToFlowQueue function.  
        //Adding the extra event is to keep the current logic where in the 
        //old version, when event was not filtered by analyzer, the 
        //dispatchEventToAnalyzerFlow function is called.
        public AutoResetEvent queueReplyNotEmptyEvent = new AutoResetEvent(false);
        /// <summary>
        /// InitConfig overwrites this queue and the event below with the single shared pair, so
        /// every flow feeds the same AnalyzerActionThreadClass.
        /// </summary>
        public Queue<AnalyzerActionQueueInfo> analyzerActionQueue = new Queue<AnalyzerActionQueueInfo>();
        public AutoResetEvent analyzerActionQueueNotEmptyEvent = new AutoResetEvent(false);
        public bool realtime;

        public AnalyzerFlowInfo(IServiceContext serviceContext)
        {
          m_ServiceContext = serviceContext;
        }
   }


    public class Configuration
    {

        public List<AnalyzerFlowInfo> analyzerFlowList = new List<AnalyzerFlowInfo>();
        /// <summary>
        /// Key is an event name (case-sensitive) and the value is the flows interested in it. A
        /// flow is listed once per time the event appears in its config, so the same event used as
        /// both a reset event and a start event adds the flow twice.
        /// </summary>
        public Dictionary<string, List<AnalyzerFlowInfo>> analyzerEvents = new Dictionary<string, List<AnalyzerFlowInfo>>();
        public string sessionName { get; set; }
        public bool textfile { get; set; } = false;
        public bool realtime { get; set; } = false;

        public bool S3HciLogs { get; set; } = false;
        public bool S3DumpLogs { get; set; } = false;

        /// <summary>
        /// Parsed with Convert.ToInt16, so values outside -32768..32767 throw OverflowException and
        /// non-numeric text throws FormatException.
        /// </summary>
        public int S3ElapsedDays { get; set; } = 0;

        /// <summary>
        /// Session unless a file, S3 or directory flag switches it to FileOnly.
        /// </summary>
        public TraceEventSourceType eventSourceType = TraceEventSourceType.Session;

        //JSON filter override
        public OverrideFilters overrideFilters;
        public BTAnalyzerConf btAnalyzer;

        public bool jsonfile { get; set; } = false;
        public string jsonfile_recursive_dir { get; set; } = null;

        public AnalyzerActionThreadClass analyzerActionThread;
    }




    public class BTAnalyzerConfig : IBTAnalyzerConfig
    {
        /// <summary>
        /// These names are resolved against the executing assembly's folder, not the working
        /// directory.
        /// </summary>
        private readonly string FILTER_OVERRIDE_JSON = "filter_override.json";
        private readonly string BT_ANALYZER_JSON = "BT_Analyzer.json";
        private readonly string BT_EVENT_CONFIG_JSON = "BTEventConfig.json";
        public IServiceContext m_ServiceContext;

        public Configuration Config { get; set; }


        public BTAnalyzerConfig(IServiceContext serviceContext)
        {
            m_ServiceContext = serviceContext;
            Config = new Configuration();
        }

        public void PrintConfig()
        {
            m_ServiceContext.Logger.Debug("--- Final Configuration -----------");
            m_ServiceContext.Logger.Debug($"eventSourceType={Config.eventSourceType}");
            m_ServiceContext.Logger.Debug("sessionName=" + Config.sessionName);
            m_ServiceContext.Logger.Debug("realtime=" + Config.realtime);
            m_ServiceContext.Logger.Debug("textfile=" + Config.textfile);
            m_ServiceContext.Logger.Debug("jsonfile=" + Config.jsonfile);



            // In realtime mode this also enumerates Bluetooth devices through BTMSFTConnections,
            // not only logging.
            if (Config.realtime)
            {
                BTMSFTConnections bTMSFTConnections = new BTMSFTConnections();
                bTMSFTConnections.getAllBTDevices(m_ServiceContext);
            }
        }

        public void AddToAnalyzerEventsDictionary(string eventName, AnalyzerFlowInfo analyzerFlowInfo)
        {


            m_ServiceContext.Logger.Debug("AddToAnalyzerEventsDictionary: add eventName=" + eventName +
                " to Analyzer: " + analyzerFlowInfo.analyzerFlowConfig.AnalyzerName);

            List<AnalyzerFlowInfo> analyzerFlows;
            // Appends to the existing list for the event, or creates a new one-element list for
            // it.
            if (Config.analyzerEvents.TryGetValue(eventName, out analyzerFlows))
            { //Exist
                analyzerFlows.Add(analyzerFlowInfo);
            }
            else
            {
                analyzerFlows = new List<AnalyzerFlowInfo>();
                analyzerFlows.Add(analyzerFlowInfo);
                Config.analyzerEvents.Add(eventName, analyzerFlows);
            }


        }


        /// <summary>
        /// The order is fixed: flags are parsed first, then the JSON files are read, then the
        /// action thread is built with the final realtime value, then each analyzer is started and
        /// registered. Missing JSON files throw FileNotFoundException from File.ReadAllText.
        /// </summary>
        public void InitConfig(string[] args, string sessionName)
        {


            Config.sessionName = sessionName;
            string flagValue = null;
            Argument arg = new Argument();

            // Source flags are tried in priority order, and only the first one present takes
            // effect. For example, "-etl a -json b" selects the ETL file a. Realtime is used only
            // when none is present. A source flag given last without a value throws from
            // getFlagValue.
            if (arg.getFlagValue(args, "-txt", ref flagValue))
            {
                Config.eventSourceType = TraceEventSourceType.FileOnly;
                // In file modes sessionName holds the file path instead of the session name that
                // was passed in.
                Config.sessionName = flagValue;
                Config.textfile = true;
            }
            else if (arg.getFlagValue(args, "-etl", ref flagValue))
            {
                Config.eventSourceType = TraceEventSourceType.FileOnly;
                Config.sessionName = flagValue;
            }
            else if (arg.getFlagValue(args, "-json", ref flagValue))
            {
                Config.eventSourceType = TraceEventSourceType.FileOnly;
                Config.sessionName = flagValue;
                Config.jsonfile = true;
            }
            else if (arg.getFlagValue(args, "-S3HciLogs", ref flagValue))
            {
                Config.eventSourceType = TraceEventSourceType.FileOnly;
                Config.S3HciLogs = true;
                Config.S3ElapsedDays = System.Convert.ToInt16(flagValue);
                ((AppLogger)m_ServiceContext.Logger).SetRecursiveMode("S3Dir");
            }
            else if (arg.getFlagValue(args, "-S3DumpLogs", ref flagValue))
            {
                Config.eventSourceType = TraceEventSourceType.FileOnly;
                Config.S3DumpLogs = true;
                Config.S3ElapsedDays = System.Convert.ToInt16(flagValue);
                ((AppLogger)m_ServiceContext.Logger).SetRecursiveMode("S3Dir");
            }
            else if (arg.getFlagValue(args, "-jsondir", ref flagValue))
            {
                Config.eventSourceType = TraceEventSourceType.FileOnly;
                Config.jsonfile_recursive_dir = flagValue;
                ((AppLogger)m_ServiceContext.Logger).SetRecursiveMode(flagValue);
            }
            else
            {
                Config.realtime = true;
            }

            // Values other than those tested leave the logger's current level unchanged.
            if (arg.getFlagValue(args, "-loglvl", ref flagValue))
            {
                if (flagValue == "DEBUG")
                    ((AppLogger)m_ServiceContext.Logger).SetLogLevel(LogLevel.LOGLEVEL_DEBUG);
                else if (flagValue == "INFO")
                    ((AppLogger)m_ServiceContext.Logger).SetLogLevel(LogLevel.LOGLEVEL_INFO);
                else if (flagValue == "ALL")
                    ((AppLogger)m_ServiceContext.Logger).SetLogLevel(LogLevel.LOGLEVEL_INFO);
            }



            string exeFilePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string overrideJson = File.ReadAllText(Path.Combine(exeFilePath, FILTER_OVERRIDE_JSON));
            Config.overrideFilters = JsonConvert.DeserializeObject<OverrideFilters>(overrideJson);

            string btJson = File.ReadAllText(Path.Combine(exeFilePath, BT_ANALYZER_JSON));
            Config.btAnalyzer = JsonConvert.DeserializeObject<BTAnalyzerConf>(btJson);

            // Kept as raw text and handed unchanged to every analyzer flow.
            string BTEventConfigJson = File.ReadAllText(Path.Combine(exeFilePath, BT_EVENT_CONFIG_JSON));


            //---- Initiate the AnalyzerAction WRTAPI thread
            Queue<AnalyzerActionQueueInfo> analyzerActionQueue = new Queue<AnalyzerActionQueueInfo>();
            AutoResetEvent analyzerActionQueueNotEmptyEvent = new AutoResetEvent(false);
            // Built before the loop so that each flow can be given its queue and event. Its thread
            // is already running when this returns.
            Config.analyzerActionThread = new AnalyzerActionThreadClass(analyzerActionQueue,
                                                                  analyzerActionQueueNotEmptyEvent,
                                                                  Config.btAnalyzer.General.ConsecutiveTriggerTimeAllowed,
                                                                  Config.realtime,
                                                                  m_ServiceContext);

            //AnalyzersGroup in the yaml which defines the Analyzer
            foreach (var analyzerGroup in Config.btAnalyzer.Analyzers.AnalyzersGroup)
            {

                // Every field of the flow info is filled before StartAnalyzerFlowThread, because
                // the started thread receives this object.
                AnalyzerFlowInfo analyzerFlowInfo = new AnalyzerFlowInfo(m_ServiceContext);
                analyzerFlowInfo.BTEventConfigJson = BTEventConfigJson;
                analyzerFlowInfo.analyzerFlowConfig = analyzerGroup;
                analyzerFlowInfo.analyzerName = analyzerGroup.AnalyzerName;
                analyzerFlowInfo.analyzerActionQueue = analyzerActionQueue;
                analyzerFlowInfo.analyzerActionQueueNotEmptyEvent = analyzerActionQueueNotEmptyEvent;
                analyzerFlowInfo.realtime = Config.realtime;
                AnalyzerFlowThreadClass analyzerFlowThread = new AnalyzerFlowThreadClass(m_ServiceContext);
                analyzerFlowThread.StartAnalyzerFlowThread(analyzerFlowInfo);
                analyzerFlowInfo.analyzerFlowThread = analyzerFlowThread;

                //Add the AnalyzerFlowInfo to the analyzerFlowList
                Config.analyzerFlowList.Add(analyzerFlowInfo);

                //Add the AnalyzerEvents to dictionary to be used by the ETWThread for filtering the incomming
                //event

                if (analyzerGroup.AnalyzerResetEvents != null)
                {
                    //Add the reset event to the dictionary
                    foreach (var analyzerEvent in analyzerGroup.AnalyzerResetEvents)
                    {
                        // Reset events are cast straight to string. An Event value that is not a
                        // string or null throws InvalidCastException here.
                        AddToAnalyzerEventsDictionary((string)analyzerEvent.Event, analyzerFlowInfo);
                    }
                }



                //Add the start event to the dictionary
                foreach (var analyzerEvent in analyzerGroup.AnalyzerEvents)
                {
                    // Newtonsoft deserialises an untyped Event as a string or as a JObject. For a
                    // JObject, GroupOrEvent wins over GroupAndEvent when both keys exist. Only the
                    // child event names are registered, and the And/Or kind is not recorded in
                    // analyzerEvents.
                    if (analyzerEvent.Event.GetType() == typeof(string))
                    {
                        AddToAnalyzerEventsDictionary((string)analyzerEvent.Event, analyzerFlowInfo);
                    }
                    else if (analyzerEvent.Event.GetType() == typeof(Newtonsoft.Json.Linq.JObject))
                    {
                        GeneralEvent generalEvent = new GeneralEvent(m_ServiceContext);

                        //Decode as GroupOrEvent for OR condition in event group, GroupAndEvent for And condition in event group
                        var token = ((JObject)analyzerEvent.Event)["GroupOrEvent"];
                        if (token == null)
                            token = ((JObject)analyzerEvent.Event)["GroupAndEvent"];

                        if (token == null)
                        {
                            throw new Exception("InitConfig: Decode btAnalyzer Event in analyzer GroupEvent canb be GroupAndEvent or GroupOrEvent");
                        }


                        // The group value must be a JSON array, or the cast throws
                        // InvalidCastException.
                        foreach (var childEventToken in (JArray)token)
                        {

                            if (childEventToken["Event"] != null)
                            {
                                AddToAnalyzerEventsDictionary((string)childEventToken["Event"], analyzerFlowInfo);
                            }
                            else
                            {
                                throw new Exception($"InitConfig: Decode btAnalyzer Event in analyzer GroupEvent  {childEventToken["Event"]}");
                            }

                        }
                    }
                    else
                    {
                        // Any other JSON shape, such as a number (deserialised as long) or an
                        // array, stops configuration with an exception.
                        throw new Exception($"InitConfig: Decode btAnalyzer Event element cannot be {analyzerEvent.Event.GetType()}");
                    }
                }
            }


        }
    }
}
