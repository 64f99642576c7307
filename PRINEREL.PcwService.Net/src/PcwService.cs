/*
 * Exposes Windows performance counters to a plugin host: endpoints list filtered counter
 * categories and their counters or instances, and accept a CountersConfiguration that says which
 * counters to sample. Configure, Config, UserSetPreset and StartSession all end up replacing
 * m_Config and calling TraceStart. TraceStart opens one PerformanceCounter per configured counter
 * into m_Counters, opens a timestamped .pcw CSV file and starts a background loop that samples
 * every open counter each interval, writes a row, raises an ETW event and switches to a new file
 * after about an hour. TraceStop, StopSession and Dispose cancel that loop, clear m_Counters and
 * close the file. m_IsEnabled must be true before TraceStart does anything, and m_Active keeps
 * start and stop from running twice. When reading counters throws InvalidOperationException, the
 * code runs "lodctr /r" through cmd.exe to rebuild the counter registry and tries again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Context;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WtfPlugin.Net.Api.Service.Attributes;
using Prinerel.Data.Message;
using Prinerel.Data.Message.Generic;
using WtfPlugin.Net.Api.Service.Events.Subscriber.Attributes;
using PRINEREL.PcwService.Net.Etw;
using PRINEREL.PcwData.Net.Configuration;
using PRINEREL.PcwData.Net.Data;
using WtfPlugin.Net.Api.Service.Provider;
using WtfPlugin.Net.Api.Service.Provider.Configuration;
using WtfPlugin.Net.Api.Service.Proxy;
using WtfPlugin.Net.Api.Service.Proxy.Data;

namespace PRINEREL.PcwService.Net.Service
{
    /// <summary>
    /// Plugin service object that the host reaches through the ServiceEndPointUrl methods below;
    /// all collection state lives in the fields of this one instance, and lock(this) guards the
    /// output file and the one-time script registration.
    /// </summary>
    [ServiceBinding("pcwservice")]
    internal class PcwService : IWtfService, IDisposable
    {
        /// <summary>
        /// True from the moment TraceStart has called StartWriteTask until TraceStop runs; it keeps
        /// a second start from opening duplicate counters and a second background loop.
        /// </summary>
        private bool m_Active;
        /// <summary>
        /// Current counter set and sampling interval; it is never null and is read again on every
        /// tick by the background loop.
        /// </summary>
        private CountersConfiguration m_Config;
        private PcwServiceConfiguration m_ServiceConfiguration;
        /// <summary>
        /// Open counters keyed by CounterData.ToString(); StartWriteTask fills it, OnTick and
        /// GetSamples read it, and StopWriteTask clears it. It is concurrent because the sample
        /// endpoint can read it while the loop updates entries.
        /// </summary>
        private readonly System.Collections.Concurrent.ConcurrentDictionary<string, PCWCounterData> m_Counters;
        
        /// <summary>
        /// Default construction starts with a fresh service configuration whose DataFolder is
        /// filled in later from GetTempDir.
        /// </summary>
        internal PcwService() : this(new PcwServiceConfiguration())
        { }
        
        /// <summary>
        /// Null until OnServiceBind runs; every log call uses ?. so the methods also work before
        /// binding.
        /// </summary>
        private IServiceContext m_ServiceContext = null;
        /// <summary>
        /// Set under lock in RegisterPCW so the registration scripts run at most once for this
        /// instance.
        /// </summary>
        private bool m_Registred = false;

        private Task m_PcwTask = null;
        private int m_CounersCnt = 0;
        private string m_OutputFilePath = "";
        /// <summary>
        /// The stream and its writer are opened and closed together under lock(this); a null
        /// m_OutputFile tells the sampling loop not to call OnTick.
        /// </summary>
        private FileStream m_OutputFile = null;
        private StreamWriter m_OutputWriter = null;
        private int m_NewFileIntervalMili = 3600000; // 1 h
        /// <summary>
        /// Recreated by every StartWriteTask; cancelling it ends that run's loop.
        /// </summary>
        CancellationTokenSource m_TokenSource = null;
        /// <summary>
        /// Directory that GetTempDir returns whenever the db service gives no usable path.
        /// </summary>
        private readonly string m_TempDirFallBack = "C:\\OSData\\SystemData\\Temp\\PRINEREL2G\\Temp";
        /// <summary>
        /// File output is turned on while this file exists, or while m_SkipPCWFlag is set.
        /// </summary>
        private readonly string m_EnablePCWFile = @"C:/temp/Intel/PoweredBy/Rings/Downloads/LogEnablement/ICPS_Teams.txt";
        /// <summary>
        /// Recomputed each time CreateOutputFile runs, so creating or deleting the marker file
        /// takes effect at the next file rollover or restart.
        /// </summary>
        private bool m_EnablePCWFlag = false;

        /// <summary>
        /// When true, CreateOutputFile writes output even without the marker file; StartSession
        /// sets it, StopSession clears it, and UserSetPreset copies is_custom into it.
        /// </summary>
        private bool m_SkipPCWFlag = false;
        /// <summary>
        /// True only while UserSetPreset is running Config.
        /// </summary>
        private bool m_UserSetCustom = false;
        /// <summary>
        /// TraceStart is a no-op unless this is true; Config, UserSetPreset and an enabled
        /// Configure set it.
        /// </summary>
        private bool m_IsEnabled = false;
        internal PcwService(PcwServiceConfiguration config)
        {
            // m_Config starts as an empty configuration so that GetActiveCounters and OnTick have
            // a non-null object before the first Configure.
            m_ServiceConfiguration = config;
            m_Config = new CountersConfiguration();
            m_Counters = new System.Collections.Concurrent.ConcurrentDictionary<string, PCWCounterData>();
        }

        /// <summary>
        /// Returns the names of the categories that start with one of the listed prefixes or
        /// contain the listed text. The Where/Select query is deferred, so the name filter runs
        /// when the caller enumerates Data.
        /// </summary>
        [ServiceEndPointUrl("category")]
        internal OperationReturnDataGeneric<IEnumerable<string>> Category()
        {
            var result = new OperationReturnDataGeneric<IEnumerable<string>> {Result = true};
            try
            {
                m_ServiceContext?.Logger.Debug($"Get Category");
                var catList = System.Diagnostics.PerformanceCounterCategory.GetCategories();
                var names = catList
                .Where(i => i.CategoryName.StartsWith("Intel") ||
                            i.CategoryName.StartsWith("Network Adapter") ||
                            i.CategoryName.StartsWith("Network QoS") ||
                            i.CategoryName.StartsWith("TCPv4") ||
                            i.CategoryName.StartsWith("TCPv6") ||
                            i.CategoryName.StartsWith("UDPv4") ||
                            i.CategoryName.StartsWith("UDPv6") ||
                            i.CategoryName.Contains("Secure Mobility Client"))
                 .Select(i => i.CategoryName);
                result.Data = names;
            }
            catch (InvalidOperationException ex)
            {
                // InstanceDataCollection reads throw InvalidOperationException when the counter
                // registry is damaged; rebuilding it with lodctr and reading once more is the only
                // retry, and a second failure returns Result false.
                try
                {
                    m_ServiceContext?.Logger.Debug($"Building performance counters: {ex}");
                    string workdir = Directory.GetCurrentDirectory();
                    ExecuteCommand(workdir, @"lodctr /R");
                    m_ServiceContext?.Logger.Debug($"Get Category once more");
                    var catList = System.Diagnostics.PerformanceCounterCategory.GetCategories();
                    var names = catList
                    .Where(i => i.CategoryName.StartsWith("Intel") ||
                                i.CategoryName.StartsWith("Network Adapter") ||
                                i.CategoryName.StartsWith("Network QoS") ||
                                i.CategoryName.StartsWith("TCPv4") ||
                                i.CategoryName.StartsWith("TCPv6") ||
                                i.CategoryName.StartsWith("UDPv4") ||
                                i.CategoryName.StartsWith("UDPv6") ||
                                i.CategoryName.Contains("Secure Mobility Client"))
                     .Select(i => i.CategoryName);
                    result.Data = names;
                }
                catch (Exception ex2)
                {
                    m_ServiceContext?.Logger.Error($"Cannot read counters again: {ex2}");
                    result.Message = $"Error: Cannot read counters";
                    result.Result = false;

                }
            }
            catch (Exception ex)
            {
                // Any other error skips the retry and reports the same generic message.
                m_ServiceContext?.Logger.Error($"Cannot read counters: {ex}");
                result.Message = $"Error: Cannot read counters";
                result.Result = false;
            }
            return result;
        }

        /// <summary>
        /// Maps each counter in the category to its per-instance raw values and sample timestamps;
        /// a missing category or a failed read gives an empty dictionary.
        /// </summary>
        [ServiceEndPointUrl("Instances")]
        internal Dictionary<string, CounterInstanceData[]> Instances(string categoryName)
        {
            m_ServiceContext?.Logger.Debug($"Get Instances(\"{categoryName}\")");
            return ProcessPerfCounterCategory(categoryName);
        }

        /// <summary>
        /// Same reading as Instances, reduced to instance names; for example a counter X with
        /// instances A and B becomes X → ["A", "B"].
        /// </summary>
        [ServiceEndPointUrl("counter")]
        internal Dictionary<string, string[]> Counters(string categoryName)
        {
            m_ServiceContext?.Logger.Debug($"Counters(\"{categoryName}\")");
                     
            var result = new Dictionary<string, string[]>();
            var infoList = ProcessPerfCounterCategory(categoryName);
            foreach (var key in infoList)
            {
                var array = key.Value;
                var names = new List<string>();
                foreach (CounterInstanceData idata in array)
                {
                    names.Add(idata.InstanceName);
                }
                result[key.Key] = names.ToArray();
            }             
            return result;
        }

        /// <summary>
        /// Applies a new counter set; config must not be null, because its Counters are counted at
        /// once. An unchanged, enabled config while collection is active returns without
        /// restarting. Otherwise the running collection stops, and it restarts only if the new
        /// config is enabled.
        /// </summary>
        [ServiceEndPointUrl("configure")]
        internal CounterData[] Configure(CountersConfiguration config)
        {
            m_ServiceContext?.Logger.Debug($"Configure counters: {config.Counters.Count()}");
        
            // The comparison relies on CountersConfiguration.Equals; if the configs are not equal,
            // the file and counters are rebuilt even when the counters look alike.
            if (m_Active && config.IsEnabled && m_Config.Equals(config))
            {
                m_ServiceContext?.Logger.Debug($"Already configured, no changes");
                return m_Config.Counters.ToArray();
            }

            // The data folder is fetched again on each reconfiguration, so new files go to the
            // path the db service currently reports.
            m_ServiceConfiguration.DataFolder = GetTempDir();
    
            m_Config = config;
            if (m_Active)
            {
                m_ServiceContext?.Logger.Debug($"Trace Stop");
                // Stopping first lets StartWriteTask rebuild m_Counters and the output file from
                // the new m_Config instead of keeping the old handles.
                TraceStop(null);
            }
            if (config.IsEnabled)
            {
                m_ServiceContext?.Logger.Debug($"Trace Start");
                // TraceStart checks m_IsEnabled, so it has to be set before the call.
                m_IsEnabled = true;
                TraceStart();
            }
            m_ServiceContext?.Logger.Debug($"Configure Done");
            return m_Config.Counters.ToArray();
        }

        /// <summary>
        /// Expects {"is_enabled": bool, "config": {"pcw_config": {...}}}. A missing is_enabled
        /// throws, and that is only logged in the catch below. Without pcw_config, only m_IsEnabled
        /// changes.
        /// </summary>
        [ServiceEndPointUrl("config")]
        internal void Config(JObject json)
        {
            try
            {
                m_ServiceContext?.Logger.Debug("");
                var jsonConfig = json["config"]?["pcw_config"] as JObject;
                m_IsEnabled = json["is_enabled"].Value<bool>();
                if (jsonConfig != null)
                {
                    if (m_IsEnabled) 
                        RegisterPCW();
                    // Copies the top-level flag into the counter config so the deserialized
                    // IsEnabled matches it before Configure decides whether to start.
                    jsonConfig["is_enabled"] = m_IsEnabled;
                    var config = JsonConvert.DeserializeObject<CountersConfiguration>(jsonConfig.ToString());
                    Configure(config);
                }
                m_ServiceContext?.Logger.Debug("done");
            }
            catch (Exception ex)
            {
                m_ServiceContext?.Logger.Debug("exception " + ex.Message);
            }
        }

        /// <summary>
        /// GUID of the event source that receives the CounterTick events, so a trace consumer can
        /// enable that provider.
        /// </summary>
        [ServiceEndPointUrl("guid")]
        internal string EtwGuid()
        {
            return PcwEventSource.Log.Guid.ToString();
        }

        [ServiceEndPointUrl("active_counters")]
        internal CounterData[] GetActiveCounters() => m_Config.Counters.ToArray();

        /// <summary>
        /// Returns the last CounterValue that OnTick stored for each open counter. The order is
        /// that of the dictionary snapshot, and the result is empty after TraceStop clears
        /// m_Counters.
        /// </summary>
        [ServiceEndPointUrl("sample")]
        internal CounterValue[] GetSamples()
        {
            m_ServiceContext?.Logger.Debug($"GetSamples");
            var values = m_Counters.ToList();
            return values.Select(i => i.Value.Sample).ToArray();
        }

        [ServiceEndPointUrl("init")]
        internal void Init()
        {
            m_ServiceContext?.Logger.Debug($"Init");
        }

        /// <summary>
        /// These lifecycle endpoints only log and report success; collection itself is driven by
        /// trace_start, trace_stop and the session endpoints.
        /// </summary>
        [ServiceEndPointUrl("start")]
        internal OperationMessage StartService()
        {
            m_ServiceContext?.Logger.Debug($"StartService");
            return new OperationMessage { Result = true, Message = "Success" };
        }

        [ServiceEndPointUrl("stop")]
        internal OperationMessage StopService()
        {
            m_ServiceContext?.Logger.Debug($"StopService");
            return new OperationMessage { Result = true, Message = "Success" };
        }

        [ServiceEndPointUrl("trace_start")]
        internal void TraceStart()
        {
            m_ServiceContext?.Logger.Debug($"PCW collect Start");
            // Does nothing while collection is already active or while collection has not been
            // enabled.
            if (!m_Active && m_IsEnabled)
            {
                m_ServiceContext?.Logger.Debug($"PCW StartWriteTask call");
                StartWriteTask();
                m_Active = true;
                m_ServiceContext?.Logger.Debug($"PCW StartWriteTask done");
            }
            m_ServiceContext?.Logger.Debug($"PCW collect Start Done");
        }

        /// <summary>
        /// Stops collection, then optionally copies the newest .pcw file to json's stopFolder. The
        /// copy happens after StopWriteTask has closed the file. The current counter list is
        /// returned and m_Config is kept.
        /// </summary>
        [ServiceEndPointUrl("trace_stop")]
        internal CounterData[] TraceStop(JObject json)
        {
            m_ServiceContext?.Logger.Debug($"PCW collect Stop");
            if (m_Active)
            {
                m_Active = false;
                StopWriteTask();
            }
            if(json!=null)
            {
                // For example {"stopFolder": "D:\\out"} copies the most recently written .pcw file
                // from DataFolder to D:\out under the same name; if that target file already
                // exists, File.Copy throws and the error is only logged.
                string stopFolder = json["stopFolder"]?.ToString();
                if (stopFolder!=null)
                {
                    DirectoryInfo root = new DirectoryInfo(m_ServiceConfiguration.DataFolder);
                    // Newest is decided by LastWriteTime, which after an hourly rollover is the
                    // file written most recently.
                    var files = root.GetFiles("*.pcw").OrderByDescending(f => f.LastWriteTime);
                    if (files.Count() > 0)
                    {
                        FileInfo fileInfo = files.First();
                        try
                        {
                            m_ServiceContext?.Logger.Error(fileInfo.FullName + " -> " + stopFolder + "\\" + fileInfo.Name);
                            File.Copy(fileInfo.FullName, stopFolder + "\\" + fileInfo.Name);
                        }
                        catch (Exception ex)
                        {
                            m_ServiceContext?.Logger.Error(ex);
                        }
                    }
                }
            }
            m_ServiceContext?.Logger.Debug($"PCW collect Stop Done");
            return m_Config.Counters.ToArray();
        }

        [ServiceEndPointUrl("start_session")]
        internal OperationMessage StartSession(CountersConfiguration counters)
        {
            // The flag is set before Configure, so the CreateOutputFile call inside StartWriteTask
            // writes a file even without the marker file.
            m_SkipPCWFlag = true;
            OperationMessage operation = new OperationMessage();
            try            {
                Configure(counters);
                // If Configure already started collection, this call finds m_Active set and does
                // nothing.
                TraceStart();
                operation.Result = true;
            }
            catch (Exception ex)
            {
                operation.Result = false;
                operation.Message = ex.Message;
            }
            return operation;
        }

        [ServiceEndPointUrl("stop_session")]
        internal OperationMessage StopSession()
        {
            // Clearing the flag first means any later output file requires the marker file again.
            m_SkipPCWFlag = false;
            OperationMessage operation = new OperationMessage();
            try
            {
                TraceStop(null);
                operation.Result = true;
                operation.Message = "Success";
            }
            catch (Exception ex)
            {
                operation.Result = false;
                operation.Message = ex.Message;
            }
            return operation;
        }

        [ServiceEndPointUrl("user_set_preset")]
        internal OperationMessage UserSetPreset(JObject json = null)
        {
            OperationMessage operation = new OperationMessage();
            try
            {
                if(json!= null)
                {
                    m_ServiceContext?.Logger.Debug($"Custom");
                    m_UserSetCustom = true;
                    m_IsEnabled = json["is_enabled"].Value<bool>();
                    m_SkipPCWFlag = json["is_custom"].Value<bool>();
                    Config(json);
                    m_UserSetCustom = false;
                }
                operation.Result = true;
                operation.Message = "Success";                    
                m_ServiceContext?.Logger.Debug("done");
            }
            catch (Exception ex)
            {
                m_ServiceContext?.Logger.Debug("exception " + ex.Message);
                operation.Result = false;
                operation.Message = ex.Message;
            }
            return operation;
        }

        /// <summary>
        /// Handler for the another_day channel; it only logs the class name.
        /// </summary>
        [SubscribeChannel("another_day")]
        private void AnotherDay(JObject data = null)
        {
            m_ServiceContext?.Logger.Info($"AnotherDay {GetType().Name}");
        }

        /// <summary>
        /// Returns an empty dictionary when the category cannot be read; an
        /// InvalidOperationException triggers lodctr and one more read.
        /// </summary>
        private Dictionary<string, CounterInstanceData[]> ProcessPerfCounterCategory(string categoryName)
        {
            var infoList = new Dictionary<string, CounterInstanceData[]>();
            try
            {
                infoList = ReadPerfCounterCategory(categoryName);
            }
            catch (InvalidOperationException ex)
            {
                m_ServiceContext?.Logger.Error(ex);
                string location = System.Reflection.Assembly.GetExecutingAssembly().Location;
                ExecuteCommand(location, @"lodctr / r");
                infoList = ReadPerfCounterCategory(categoryName);
            }
            catch (Exception ex)
            {
                m_ServiceContext?.Logger.Error(ex);
            }
            return infoList;
        }

        /// <summary>
        /// ReadCategory returns one InstanceDataCollection per counter. The values are copied to an
        /// array and walked by index, and the result is keyed by each collection's CounterName.
        /// Errors are logged, and whatever was gathered so far is returned.
        /// </summary>
        private Dictionary<string, CounterInstanceData[]> ReadPerfCounterCategory(string categoryName)
        {
            var infoList = new Dictionary<string, CounterInstanceData[]>();

            try
            {
                if (!System.Diagnostics.PerformanceCounterCategory.Exists(categoryName)) return infoList;
                var category = new System.Diagnostics.PerformanceCounterCategory(categoryName);
                var instData = category.ReadCategory();
                var col = instData.Keys;
                var lst = new string[col.Count];
                col.CopyTo(lst, 0);
                var val = instData.Values;
                var vlst = new System.Diagnostics.InstanceDataCollection[val.Count];
                val.CopyTo(vlst, 0);

                for (int i = 0; i < lst.Length; i++)
                {
                    var data = ProcessInstanceDataCollection(vlst[i]);
                    // Counters without any instance data are left out, so callers see only
                    // counters that currently report values.
                    if(data.Length!=0)
                        infoList[vlst[i].CounterName] = data;
                }
            }
            catch (Exception ex)
            {
                m_ServiceContext?.Logger.Error(ex);
            }
            return infoList;
        }

        /// <summary>
        /// Builds one CounterInstanceData per instance, in the order of the collection's Values;
        /// the key array only supplies the count.
        /// </summary>
        private CounterInstanceData[] ProcessInstanceDataCollection(System.Diagnostics.InstanceDataCollection idCol)
        {
            var col = idCol.Keys;
            var lst = new string[col.Count];
            col.CopyTo(lst, 0);
            var val = idCol.Values;
            var vlst = new System.Diagnostics.InstanceData[val.Count];
            val.CopyTo(vlst, 0);
            m_ServiceContext?.Logger.Debug($"InstanceDataCollection for \"{idCol.CounterName}\" has {idCol.Count} elements.");
            CounterInstanceData[] infoList = new CounterInstanceData[lst.Length];
            for (var i = 0; i < lst.Length; i++)
            {
                infoList[i] = ProcessInstanceDataObject(vlst[i]);
            }
            return infoList;
        }

        /// <summary>
        /// Copies one instance reading into the transfer type: raw value, instance name and the
        /// sample's TimeStamp.
        /// </summary>
        private CounterInstanceData ProcessInstanceDataObject(System.Diagnostics.InstanceData instData)
        {
            return new CounterInstanceData
            {
                RawValue = instData.RawValue,
                InstanceName = instData.InstanceName,
                Timestamp = instData.Sample.TimeStamp
            };
        }

        private void CreateOutputFile()
        {
            // Returns without opening a file when there is no data folder, no configured counter,
            // or neither the marker file nor m_SkipPCWFlag. m_OutputFile then stays null and the
            // loop does not sample.
            m_EnablePCWFlag = File.Exists(m_EnablePCWFile) || m_SkipPCWFlag;
            m_ServiceContext?.Logger.Debug($"_mEnablePCWFlag: { m_EnablePCWFlag } - { m_EnablePCWFile }");
            if (m_ServiceConfiguration.DataFolder == null || m_Config.Counters.ToList().Count() <= 0 || !m_EnablePCWFlag)
                return;
            
            if (!Directory.Exists(m_ServiceConfiguration.DataFolder))
                Directory.CreateDirectory(m_ServiceConfiguration.DataFolder);

            // The name uses the local time down to milliseconds (MM-dd-yyyy_HH-mm-ss_fff), so the
            // file opened at each hourly rollover gets its own name.
            m_OutputFilePath = Path.Combine(m_ServiceConfiguration.DataFolder, $"prinerel-pcw-{DateTime.Now:MM-dd-yyyy_HH-mm-ss_fff}.pcw");
            m_ServiceContext?.Logger.Debug($@"_mOutputFilePath : " + m_OutputFilePath);
            // OnTick writes and CloseOutpuFile closes under the same lock, so a row is never
            // written while the writer is being replaced.
            lock (this)
            {
                m_OutputFile = File.Open(m_OutputFilePath, FileMode.Create);
                // AutoFlush puts each row on disk at once, so the file TraceStop copies holds
                // every row written so far.
                m_OutputWriter = new StreamWriter(m_OutputFile) {AutoFlush = true};
                // Six columns, in the order OnTick writes them on each row.
                m_OutputWriter.WriteLine("Name, Timestamp, CounterTimeStamp, HostTimeStamp, UtcTimeStamp, Raw Value");
            }
            
            m_ServiceContext?.Logger.Debug($@"CreateOutputFile: " + m_OutputFilePath);
        }

        /// <summary>
        /// Closes the writer and then the stream, logging rather than throwing on errors; setting
        /// m_OutputFile to null makes the loop skip OnTick until a new file is opened.
        /// </summary>
        private void CloseOutpuFile()
        {
            m_ServiceContext?.Logger.Debug("Closing " + m_OutputFilePath);
            lock (this)
            {
                try
                {
                    m_OutputWriter?.Close();
                    m_OutputFile?.Close();
                }
                catch (Exception ex)
                {
                    m_ServiceContext?.Logger.Error(ex);
                }
                m_OutputFile = null;
            }
        }

        /// <summary>
        /// Opens the configured counters, opens the output file, normalizes the interval and starts
        /// the sampling loop. On the first counter that fails to open, lodctr /r runs twice, one
        /// second apart; later counters are then tried, but the failed one is not retried in this
        /// pass.
        /// </summary>
        private void StartWriteTask()
        {
            int counters_cnt = 0;
            bool firstTry = true;
            try
            {
                m_ServiceContext?.Logger.Debug($"Try listen to {m_Config.Counters.ToList().Count()} counters");
                foreach (var counterData in m_Config.Counters)
                {
                    try
                    {
                        PCWCounterData pcwCounter = new PCWCounterData();
                        var category = new System.Diagnostics.PerformanceCounterCategory(counterData.Category);
                        // The category type decides which constructor to use: single-instance
                        // counters take no instance name, and multi-instance counters need the
                        // configured Instance.
                        switch(category.CategoryType)
                        {
                            case System.Diagnostics.PerformanceCounterCategoryType.SingleInstance:
                                pcwCounter.Counter = new System.Diagnostics.PerformanceCounter(counterData.Category, counterData.Counter);
                                break;
                            case System.Diagnostics.PerformanceCounterCategoryType.MultiInstance:
                                pcwCounter.Counter = new System.Diagnostics.PerformanceCounter(counterData.Category, counterData.Counter, counterData.Instance);
                                break;
                            default:
                                // In a switch inside foreach, continue moves on to the next
                                // configured counter, so a category of unknown type is neither
                                // added nor counted.
                                continue;
                        }
                        var instanceId = counterData.ToString();
                        // If two configured counters have the same key, the first one is kept and
                        // later ones are only logged; the count still goes up for them.
                        if (!m_Counters.TryAdd(instanceId, pcwCounter))
                        {
                            m_ServiceContext?.Logger.Debug($"Failed add counter, already exists: {instanceId}");
                        }
                        counters_cnt++;
                    }
                    catch(Exception ex)
                    {
                        try
                        {
                            m_ServiceContext?.Logger.Error("Exception : " + ex.Message);
                            if(firstTry)
                            {
                                firstTry = false;
                                m_ServiceContext?.Logger.Error("lodctr 1");
                                ExecuteCommand(".", @"lodctr /r");
                                Thread.Sleep(1000);
                                m_ServiceContext?.Logger.Error("lodctr 2");
                                ExecuteCommand(".", @"lodctr /r");                            
                            }
                            m_ServiceContext?.Logger.Error($"counterData : {counterData}");
                        }
                        catch(Exception ex2)
                        {
                            m_ServiceContext?.Logger.Error("counterData Exception : " + ex2.Message);
                        }
                    }
                }
                m_ServiceContext?.Logger.Debug($"Listening to {counters_cnt} counters");
                if (counters_cnt == 0)
                {
                    m_ServiceContext?.Logger.Error("Impossible add PCW counters");
                }

                CreateOutputFile();
                // Zero or negative intervals become 1000 ms; the value is written back into
                // m_Config, so the loop reads the fixed value.
                m_Config.SamplingInterval = m_Config.SamplingInterval > 0 ? m_Config.SamplingInterval : 1000;
                // Captured by the loop and reset on every start, so each run's first file lasts a
                // full hour of loop sleep time.
                int countdownMili = m_NewFileIntervalMili;
                m_TokenSource = new CancellationTokenSource();
                var token = m_TokenSource.Token;
                m_ServiceContext?.Logger.Debug("Create PcwTask");
                // Each pass sleeps in 500 ms slices and then samples once. For example, interval
                // 1200 runs 1200 → 700 → 200 → −300, three slices, so the real period is rounded
                // up to 1500 ms. The countdown drops 500 per slice, so a new file starts after
                // 7200 slices.
                m_PcwTask = new Task(() =>
                {
                    m_ServiceContext?.Logger.Debug("PcwTask");
                    while (!token.IsCancellationRequested)
                    {
                        int interval = m_Config.SamplingInterval;
                        while (interval > 0 && !token.IsCancellationRequested)
                        {
                            var ts = 500;
                            interval -= ts;
                            countdownMili -= ts;
                            Thread.Sleep(ts); // break wait for cancellation request
                        }
                        // Without an open file no row is written, and no ETW event is raised and
                        // no sample is stored either.
                        if (m_OutputFile != null)
                            OnTick();

                        // Rollover closes the current file and opens a new one, which
                        // CreateOutputFile may skip if the marker file is gone.
                        if(countdownMili <= 0)
                        {
                            countdownMili = m_NewFileIntervalMili;
                            CloseOutpuFile();
                            CreateOutputFile();
                        }
                    }
                    m_ServiceContext?.Logger.Debug($"m_PcwTask task completed");
                });
                m_PcwTask.Start();
                m_ServiceContext?.Logger.Debug($"m_PcwTask task started");
            }
            catch (Exception ex)
            {
                m_ServiceContext?.Logger.Error(ex);
            }
        }

        /// <summary>
        /// Samples every configured counter that has an open entry and writes one CSV row plus one
        /// ETW event for each. An exception from one counter ends the rest of that tick, and the
        /// next tick starts over.
        /// </summary>
        private void OnTick()
        {
            try
            {
                var dateTimeOffset = DateTimeOffset.Now;
                // Subtracting a DateTime converts the 1970 date as local time, so msStamp is Unix
                // milliseconds plus the local UTC offset; at UTC+2 it is 7,200,000 higher than
                // tsStamp, which is true Unix time.
                var msStamp = (long)((dateTimeOffset - new DateTime(1970, 1, 1, 0, 0, 0)).TotalMilliseconds);
                var tsStamp = dateTimeOffset.ToUnixTimeMilliseconds();
                foreach (var counterData in m_Config.Counters)
                {
                    // A counter that StartWriteTask could not create or skipped has no entry.
                    if (!m_Counters.TryGetValue(counterData.ToString(), out var pcwCounter))
                        continue;
                    // NextSample reads the counter's current raw value along with its system and
                    // counter timestamps.
                    var sample = pcwCounter.Counter.NextSample();
                    var counterValue = new CounterValue
                    {
                        Counter = {Category = counterData.Category, Counter = counterData.Counter, Instance = counterData.Instance},
                        Timestamp = sample.TimeStamp,
                        RawValue = sample.RawValue
                    };
                    // Stored so that the sample endpoint returns the latest reading without
                    // reading the counter again.
                    pcwCounter.Sample = counterValue;

                    lock (this)
                    {
                        // The first column is the configured counter's ToString(), the same text
                        // used as its key in m_Counters.
                        m_OutputWriter?.WriteLine($"{counterData}, " +
                                                  $"{sample.TimeStamp}, " +
                                                  $"{sample.CounterTimeStamp}, " +
                                                  $"{msStamp}, " +
                                                  $"{tsStamp}, " +
                                                  $"{sample.RawValue}");
                    }
                    PcwEventSource.Log.CounterTick(counterValue);
                }
            }
            catch (Exception ex)
            {
                m_ServiceContext?.Logger.Error(ex);
            }
        }

        /// <summary>
        /// Cancel only signals the loop, which notices within one 500 ms slice; it is not awaited.
        /// Clearing m_Counters and closing the file make any tick still in progress skip the
        /// remaining counters and write nothing.
        /// </summary>
        private void StopWriteTask()
        {
            try
            {
                m_TokenSource?.Cancel();
                m_Counters?.Clear();
                CloseOutpuFile();
            }
            catch (Exception ex)
            {
                m_ServiceContext?.Logger.Error(ex);
            }
        }

        /// <summary>
        /// Called by the host with its context. There is no await, so the body runs synchronously:
        /// it stores the context, resolves the data folder and runs the registration scripts.
        /// </summary>
        public async void OnServiceBind(IServiceContext serviceContext)
        {
            m_ServiceContext = serviceContext;
            m_ServiceContext?.Logger.Info($"");
            m_ServiceConfiguration.DataFolder = GetTempDir();
            RegisterPCW();
        }
    
        /// <summary>
        /// Disposing stops collection the same way trace_stop does, without copying any file.
        /// </summary>
        public void Dispose()
        {
            StopWriteTask();
        }

        /// <summary>
        /// Runs the two batch files that register the ETW and counter definitions, once per
        /// instance. They are found under the parent of the directory of the assembly's code base,
        /// after the "file:/" prefix is cut off.
        /// </summary>
        private void RegisterPCW()
        {
            lock (this)
            {
                if (m_Registred)
                    return;
                var CodeBase = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().CodeBase).Substring(@"file:/".Length);
                var part_path = System.IO.Directory.GetParent(CodeBase).FullName;
                ExecuteCommand(part_path + @"\ETW_PCW_EVENTS\", "RegisterInternalEtwPcwFiles.bat");
                ExecuteCommand(part_path + @"\ETW_PCW_EVENTS\PCW\uCode\", "RegisterFwStatisticsPcw.bat");
                m_Registred = true;
            }
        }

        /// <summary>
        /// Runs the command through cmd.exe /c in workdir and blocks until it exits. Output and
        /// error lines are collected with "output &gt;&gt; " and "error &gt;&gt; " prefixes, logged
        /// with the exit code and returned; if the process cannot start, the error is logged and
        /// the text collected so far is returned.
        /// </summary>
        private string ExecuteCommand(string workdir, string command)
        {
            var procInfo = new System.Diagnostics.ProcessStartInfo($@"cmd.exe", @"/c " + command)
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                WorkingDirectory = workdir
            };
            string result = "";
            try
            {
                m_ServiceContext?.Logger.Info("");
                System.Diagnostics.Process process = System.Diagnostics.Process.Start(procInfo);
                process.OutputDataReceived += (sender, e) =>
                {
                    result = result + $"output >> {e.Data}{Environment.NewLine}";
                };
                process.BeginOutputReadLine();
                process.ErrorDataReceived += (sender, e) =>
                {
                    result = result + $"error >> {e.Data}{Environment.NewLine}";
                };
                process.BeginErrorReadLine();
                // The parameterless WaitForExit also waits for the redirected streams to reach end
                // of file, so result holds all lines once it returns.
                process.WaitForExit();
                m_ServiceContext?.Logger.Info($"ExitCode: {process.ExitCode}");
                m_ServiceContext?.Logger.Info("Execute result: " + result);
                process.Close();
            }
            catch (Exception ex)
            {
                m_ServiceContext?.Logger.Error($"Cannot read counters: {ex}");
            }
            return result;
        }

        /// <summary>
        /// Asks the db service for the temp_output_path value, allowing 5 s to resolve the service
        /// and 60 s for the call. Only a non-empty string is used. No context, no service, an error
        /// reply, an empty value or any exception gives the fallback directory.
        /// </summary>
        private string GetTempDir()
        {
            var serviceProviderConfiguration = new ServiceProviderConfiguration
            {
                ServiceName = "db",
                ServiceResolveTimeOut = TimeSpan.FromSeconds(5)
            };

            try
            {
                var serviceProxy = m_ServiceContext?.ServiceProvider.GetService(ref serviceProviderConfiguration);
                if (serviceProxy == null)
                {
                    return m_TempDirFallBack;
                }
                var callData = new CallData
                {
                    EndPointUrl = "get",
                    CallTimeOut = TimeSpan.FromSeconds(60)
                };
                var jsonObject = new JObject
                {
                    ["key"] = "temp_output_path"
                };
                var data = serviceProxy.Call<string, JObject>(callData, jsonObject);
                // If the call succeeds but Data is null, Length throws, and the catch returns the
                // fallback.
                if (data != null && !data.HasError && data.Data.Length > 0)
                {
                    return data.Data;
                }
                return m_TempDirFallBack;
           }
            catch (Exception e)
            {
                m_ServiceContext?.Logger.Info($"Exception: {e}.");
                return m_TempDirFallBack;
            }
        }
    }
}
