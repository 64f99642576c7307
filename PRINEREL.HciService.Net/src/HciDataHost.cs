/*
 * Collects ETW events and writes them as JSON records. SetConfig stores a map from provider GUID
 * to event filters, and Init builds two collectors from it: a real-time session for the configured
 * providers and an ETL file session for one fixed provider. StartHost starts both and a daily
 * rotation timer. Each real-time event then arrives in ConsumeData, passes through FilterEvent, is
 * serialized, and goes to WriteOutputData, which writes a rotating .log file, an ETW logger and a
 * publisher channel under lock(this). CreateNewFile renames and reopens the outputs each day, and
 * StopHost or StopAll tear the host down according to an enable flag read from a "db" service.
 * Other helpers query that service to enrich trigger and folder-ready records, and a separate HID
 * path aggregates per-connection Bluetooth traffic into histograms.
 */
using Etw.Core.Api.DataCollector.EtwFile;
using Etw.Core.Api.DataCollector.Factory;
using Etw.Core.Api.DataCollector.Generic.Configuration;
using Etw.Core.Api.DataCollector.RealTime;
using Etw.Core.Api.DataCollector.RealTime.Consumer;
using Etw.Core.Api.DataCollector.RealTime.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Timers;
using Types.Extensions.Arrays;
using Prinerel.Data.Message;
using WtfPlugin.Net.Api.Service.Context;
using WtfPlugin.Net.Api.Service.Events.Publisher.Data;
using WtfPlugin.Net.Api.Service.Proxy.Data;
using WtfPlugin.Net.Api.Service.Provider.Configuration;
using PRINEREL.HciService.Net.Service;
using PRINEREL.HciService.Net.Session;
using Timer = System.Timers.Timer;

namespace PRINEREL.HciService.Net.Host
{
    public partial class HciDataHost : IRealTimeDataConsumer
    {
        /// <summary>
        /// Together with m_use_log_file, selects which of the ETL and log paths StopHost returns to
        /// its caller.
        /// </summary>
        private bool m_use_etl_file = false; //default off

        /// <summary>
        /// Source of both collectors; Init and CreateNewFile request them from it.
        /// </summary>
        private IDataCollectorFactory m_DataCollectorFactory;
        private IServiceContext m_ServiceContext;

        /// <summary>
        /// Null until Init creates it. StopAll resets it to null, and that is the condition Init
        /// checks before rebuilding both collectors on the next SetConfig.
        /// </summary>
        private IRealTimeDataCollector m_RealTimeDataCollector;
        /// <summary>
        /// ETL file session; CreateNewFile stops it and builds a replacement on each daily
        /// rotation.
        /// </summary>
        private IFileDataCollector m_FileDataCollector;
        /// <summary>
        /// Receives each output line in WriteOutputData, alongside the file and the publisher.
        /// </summary>
        private readonly IHciEtwLogger m_HciEtwLogger;
        /// <summary>
        /// Kept so that CreateNewFile can reuse the same session settings and change only FilePath.
        /// StopHost treats null here as "Init never ran".
        /// </summary>
        private FileDataConfiguration m_FileDataConfiguration;

        private bool m_use_log_file = false;   //default off
        /// <summary>
        /// Base name shared by the .etl and .log outputs; only the extension differs.
        /// </summary>
        private string m_FileName;
        private string m_OutputFilePath;

        /// <summary>
        /// Opened by SwitchToNewLogFile and closed by CloseLogFile; WriteOutputData writes through
        /// m_OutputWriter, which has AutoFlush on.
        /// </summary>
        private FileStream m_OutputFile;

        private StreamWriter m_OutputWriter;

        /// <summary>
        /// Guarded by lock(this). StartHost sets it and StopAll clears it, and CreateNewFile checks
        /// it so that a timer tick arriving after a stop does nothing.
        /// </summary>
        private bool m_HasStarted;
        /// <summary>
        /// 24 * 60 * 60 * 1000 = 86,400,000 ms, the interval of the rotation timer.
        /// </summary>
        private readonly int m_NewFile_Timeout_mili = 24 * 60 * 60 * 1000; //One day
        private Timer m_NewFile_Timer;

        private string m_Config;
        /// <summary>
        /// Deserialized from the SetConfig JSON. Init enables one provider per key, and FilterEvent
        /// looks up each incoming event by its provider GUID.
        /// </summary>
        private Dictionary<Guid, ProviderDetails> m_ProvidersFilters;
        /// <summary>
        /// Mirror of the keys of m_ProvidersFilters, rebuilt on each SetConfig. Init also locks on
        /// this list, so it must be non-null before Init runs.
        /// </summary>
        private List<Guid> m_Providers;
        /// <summary>
        /// Used by GetTempDir when the db service returns no path or throws.
        /// </summary>
        private readonly string m_TempDirFallBack;
        /// <summary>
        /// Empty means unresolved. GetTempDir returns early once this holds a value, so a
        /// successful lookup happens at most once.
        /// </summary>
        private string m_PrinerelTempPath = "";
        /// <summary>
        /// When true, StopHost writes a PrinerelTrigger record before deciding whether to stop.
        /// </summary>
        public bool LogPrinerelEvents { get; set; } = false;//default off

        /// <summary>
        /// Formatted time of the last PrinerelTrigger record, copied into the next
        /// PrinerelFolderReady record; it stays empty until LogPrinerelStop runs.
        /// </summary>
        private string m_LastTrigger = "";

        /// <summary>
        /// Last answer from GetSystemInfo, refreshed by each LogPrinerelFolderReady call.
        /// </summary>
        private JObject m_SystemInfo;

        /// <summary>
        /// Compared by value against the configured provider keys in Init.
        /// </summary>
        private Guid m_msft_kernel_power = new Guid("331C3B3A-2005-44C2-AC5E-77220C37D6B4");
        private Guid m_msft_wlan_auto_cfg;
        private Guid m_msft_bth_bthport = new Guid("7eb959aa-2e7c-4b5e-a2a0-fb551a94c7ae");

        private string m_preset = "";
        /// <summary>
        /// Set by Configure, then overwritten in StopHost with the db value from GetIsEnabled;
        /// false there makes StopHost stop everything.
        /// </summary>
        private bool m_is_enabled = false;
        /// <summary>
        /// Counts every event that reaches ConsumeData, while m_ev_out_cnt counts those passing
        /// FilterEvent. Both appear in the log line written every 100 passed events.
        /// </summary>
        private long m_ev_in_cnt = 0;
        private long m_ev_out_cnt = 0;

        /// <summary>
        /// Loop condition of MesureProcCPU; the loop ends only after this turns false and the
        /// current measurement has returned.
        /// </summary>
        private bool m_keep_mesure_cpu = false;
        /// <summary>
        /// Written by MesureProcCPU and read by ConsumeData, both under m_lock_average_cpu.
        /// </summary>
        private float m_average_cpu = 0;
        private readonly object m_lock_average_cpu = new object();
        /// <summary>
        /// Number of 50 ms throttling sleeps ConsumeData has taken; it is logged with the event
        /// counters.
        /// </summary>
        private long m_hi_cpu_sleep_cnt = 0;

        #region Telemetry data collection
        /// <summary>
        /// Event ID that Init enables on the Bluetooth port provider; GatherTelemetry routes only
        /// this ID to the HID aggregation.
        /// </summary>
        const int HID_EVENT_ID = 264;
        /// <summary>
        /// Gather_HID_Telemetry ignores events whose Channel_ID payload differs from this value.
        /// </summary>
        const int HID_CHANNEL = 4;
        /// <inheritdoc />
        public const string HID_CHANNEL_ID_KEY = "Channel_ID";
        private const string HID_CONNECTION_HANDLE = "Connection_Handle";
        private const string HID_PDU_LENGTH = "PDU_Length";

        /// <summary>
        /// DateTime ticks are 100 ns, so 10,000,000 ticks make one second; every duration below is
        /// in these units.
        /// </summary>
        private const long ONE_SEC_IN_100_NANO = 10000000;// 100 nanosecond
        /// <summary>
        /// 75,000 ticks x 100 ns = 7.5 ms. This is the bucket width of the in-active histogram, and
        /// it is added to each activity span so that a single event counts as one period.
        /// </summary>
        private const long HID_SEQ_PERIOD = 75 * 1000;// 7.5ms in 100 nanosecond units
        private const long HID_CALC_PERIOD = ONE_SEC_IN_100_NANO; // 1 second normalization period
        /// <summary>
        /// 20 s, the bucket width of the idle histogram.
        /// </summary>
        private const long IDLE_PERIOD = 20 * ONE_SEC_IN_100_NANO;

        /// <summary>
        /// Once a connection's idle count passes 1,000,000, its idle histogram and count are reset.
        /// </summary>
        private const Int32 HID_IDLE_EV_MAX = 1000 * 1000;

        /// <summary>
        /// Bucket counts; the last bucket of each histogram collects every value beyond its range.
        /// </summary>
        private const int ACTIVE_HISTOGRAM_SIZE = 10;
        private const int IDLE_HISTOGRAM_SIZE = 15;
        private const int ACTIVITY_HISTOGRAM_SIZE = 25;
        private const bool DBG_CONSOLE = false;

        /// <summary>
        /// Maps provider GUID to the event IDs GatherTelemetry will examine; events outside it are
        /// never aggregated.
        /// </summary>
        private Dictionary<Guid, List<int>> m_TelemetryFilters;

        /// <summary>
        /// Per-connection aggregate of HID traffic, stored by value in hid_telemetry. Because it is
        /// a struct, Gather_HID_Telemetry copies it out, changes the copy and writes it back.
        /// </summary>
        struct HID_Telemetry
        {
            public const string EventName = "HID Telemetry";
            public Int64 hndl;
            /// <summary>
            /// start_ts and end_ts are the ticks of the first and the latest event of the current
            /// activity burst.
            /// </summary>
            public Int64 start_ts;
            public Int64 end_ts;
            /// <summary>
            /// Sum of PDU_Length payloads in the burst. bit_rate is this sum per 100 ns tick until
            /// DumpTelemetry scales it to per second.
            /// </summary>
            public UInt64 total_pdu_len;
            public Single bit_rate;

            public float[] in_active_histogram; //approx 7.5ms resolution
            public Int32 in_active_cnt;
            public Int64 in_active_resolution;

            public float[] idle_histogram;
            public Int32 idle_cnt;
            public Int64 idle_resolution;

            /// <summary>
            /// Burst length in ticks while collecting; DumpTelemetry converts it to seconds.
            /// </summary>
            public Single activity_duration;
            public float[] activity_histogram;
            public Int32 activity_cnt;
            public Int64 activity_resolution;

            /// <summary>
            /// Starts a new burst at ts and replaces the in-active histogram. The idle and activity
            /// histograms and idle_cnt are left untouched, so they keep accumulating across bursts.
            /// </summary>
            public HID_Telemetry Init(Int64 conn_hndl, Int64 ts, UInt64 pdu_len)
            {
                this.hndl = conn_hndl;
                this.start_ts = ts;
                this.end_ts = ts;
                this.total_pdu_len = pdu_len;
                this.bit_rate = pdu_len / HID_SEQ_PERIOD;
                in_active_histogram = new float[ACTIVE_HISTOGRAM_SIZE];
                in_active_histogram = Enumerable.Repeat(0.0f, ACTIVE_HISTOGRAM_SIZE).ToArray();
                in_active_cnt = 0;
                in_active_resolution = HID_SEQ_PERIOD;

                idle_resolution = IDLE_PERIOD;

                // Each activity bucket spans 2 s, so with 25 buckets, bursts of 48 s or more share
                // the last one.
                activity_resolution = ONE_SEC_IN_100_NANO * 2; // 2 seconds 
                // A fresh burst counts as one 7.5 ms period, matching how Gather_HID_Telemetry
                // measures longer bursts.
                activity_duration = HID_SEQ_PERIOD;
                // Called on a variable, the struct is changed in place, so callers may ignore this
                // returned copy.
                return this;
            }

            /// <summary>
            /// Clears the idle histogram and its count. It runs when a connection is first seen and
            /// again after the count exceeds HID_IDLE_EV_MAX.
            /// </summary>
            public HID_Telemetry InitIdleHistogram()
            {
                idle_histogram = new float[IDLE_HISTOGRAM_SIZE];
                idle_histogram = Enumerable.Repeat(0.0f, IDLE_HISTOGRAM_SIZE).ToArray();
                idle_cnt = 0;
                return this;
            }
            /// <summary>
            /// Clears the activity histogram. Gather_HID_Telemetry calls it when a connection is
            /// first seen, so activity counts persist across that connection's bursts.
            /// </summary>
            public HID_Telemetry InitActivityHistogram()
            {
                this.activity_histogram = new float[ACTIVITY_HISTOGRAM_SIZE];
                this.activity_histogram = Enumerable.Repeat(0.0f, ACTIVITY_HISTOGRAM_SIZE).ToArray();
                this.activity_cnt = 0;
                return this;
            }
        }
        #endregion



        /// <summary>
        /// Uses the default collector factory and a new HciEtwLogger, delegating to the constructor
        /// that takes both explicitly.
        /// </summary>
        public HciDataHost(IServiceContext serviceContext) : this(DataCollectorFactory.CreateNew(), new HciEtwLogger(), serviceContext)
        {
        }

        /// <summary>
        /// Builds the two collectors: a real-time session for the configured providers and an ETL
        /// file session for a single fixed provider. It does work only while
        /// m_RealTimeDataCollector is null, so after the first successful build, later SetConfig
        /// calls change filtering but not which providers are enabled, until StopAll clears the
        /// collector. If the real-time factory call throws, the collector stays null and the next
        /// call retries the whole build.
        /// </summary>
        private void Init()
        {
            lock (this)
            {
                if (m_RealTimeDataCollector == null)
                {
                    // Resolved first because both the .log and .etl paths below are combined with
                    // m_PrinerelTempPath.
                    GetTempDir();
                    lock (m_Providers)
                    {
                        RealTimeDataConfiguration realTimeConfig = new RealTimeDataConfiguration();
                        // A 10 ms flush with small buffers keeps real-time delivery latency low.
                        realTimeConfig.SessionConfiguration.BufferFlushTime = TimeSpan.FromMilliseconds(10);
                        realTimeConfig.SessionConfiguration.SessionName = "prinerel-msft-mon";
                        realTimeConfig.SessionConfiguration.FlushBufferMB = 0.5;
                        realTimeConfig.SessionConfiguration.SessionBufferMB = 1;

                        // Events still queued when the collector is disposed are delivered rather
                        // than dropped.
                        realTimeConfig.QueueConfiguration.FlushAllEventsOnDispose = true;

                        List<ProviderConfiguration> providersConfigurationList = new List<ProviderConfiguration>();

                        // Only three providers get a fixed event-ID allow-list; every other
                        // provider enables all of its events.
                        foreach (KeyValuePair<Guid, ProviderDetails> providersFilter in m_ProvidersFilters)
                        {
                            if (providersFilter.Key.Equals(m_msft_kernel_power))
                            {
                                //limit events for kernel_power profider
                                providersConfigurationList.Add(new ManifestProviderConfiguration
                                {
                                    ProviderId = providersFilter.Key,
                                    EventIDsToEnable = new List<int>() { 1, 2 }
                                });

                            }
                            else if (providersFilter.Key.Equals(m_msft_wlan_auto_cfg))
                            {
                                //limit events for wlan_auto_cfg profider
                                providersConfigurationList.Add(new ManifestProviderConfiguration
                                {
                                    ProviderId = providersFilter.Key,
                                    EventIDsToEnable = new List<int>() { 20009 }
                                });
                            }
                            else if (providersFilter.Key.Equals(m_msft_bth_bthport))
                            {
                                // add HID to Bluetooth profider
                                providersConfigurationList.Add(new ManifestProviderConfiguration
                                {
                                    ProviderId = providersFilter.Key,
                                    EventIDsToEnable = new List<int>() { HID_EVENT_ID, 402, 65279 }
                                });
                            }
                            else
                            {
                                providersConfigurationList.Add(new ManifestProviderConfiguration
                                {
                                    ProviderId = providersFilter.Key,
                                });
                            }

                        }

                        realTimeConfig.ProvidersConfiguration = providersConfigurationList;

                        try
                        {
                            m_ServiceContext?.Logger.Info("GetRealTimeDataCollector");
                            // Failure is only logged; StartHost calls the collector through the
                            // null-conditional, so a null collector starts nothing.
                            m_RealTimeDataCollector = m_DataCollectorFactory.GetRealTimeDataCollector(realTimeConfig);
                        }
                        catch (Exception e)
                        {
                            m_ServiceContext?.Logger.Error("GetRealTimeDataCollector exception " + e.Message);
                        }


                        // The name carries the machine name and a millisecond timestamp so each
                        // rotation gets a distinct file; the same name is reused for the .etl
                        // below.
                        m_FileName = $"prinerel-msft-filter-{Environment.MachineName}_{DateTime.Now:MM-dd-yyyy_HH-mm-ss_fff}";
                        // Opens the .log file now, before any event can reach WriteOutputData.
                        SwitchToNewLogFile();

                        m_FileDataConfiguration = null;
                        // Buffer sizes are in MB; FlushBufferMB 0.0009765625 is 1/1024 MB, that
                        // is, 1 KB.
                        m_FileDataConfiguration = new FileDataConfiguration
                        {
                            SessionConfiguration =
                            {
                                    CircularBufferMB = 100,
                                    BufferFlushTime = TimeSpan.FromSeconds(1),
                                    SessionName = "prinerel-msft-filter",
                                    FlushBufferMB = 0.0009765625,
                                    SessionBufferMB = 1
                                },
                            FilePath = Path.Combine(m_PrinerelTempPath, m_FileName + ".etl"),
                            ProvidersConfiguration = new ManifestProviderConfiguration[]
                            {
                                    new ManifestProviderConfiguration
                                    {
                                        // This file session records only this one provider,
                                        // independent of the SetConfig provider list.
                                        ProviderId = Guid.Parse("{C615DEA3-E5E3-4009-9773-EA7B243A48FE}")
                                    }
                            }
                        };

                        m_ServiceContext?.Logger.Info(m_FileDataConfiguration.FilePath);

                        try
                        {
                            m_ServiceContext?.Logger.Info("GetEtlFileCollector");
                            m_FileDataCollector = m_DataCollectorFactory.GetEtlFileCollector(m_FileDataConfiguration);
                        }
                        catch (Exception e)
                        {
                            m_ServiceContext?.Logger.Error("GetEtlFileCollector exception " + e.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts the real-time collector with this object as consumer, then installs the daily
        /// rotation timer and starts the ETL collector. If the real-time start throws, it logs the
        /// error, asks the actors service to log active ETW sessions, stops the collector and
        /// returns without marking the host started, so a later call can retry. Failures after that
        /// point are logged but m_HasStarted is still set.
        /// </summary>
        public void StartHost()
        {
            m_ServiceContext?.Logger.Info("StartHost");
            lock (this)
            {
                // Repeated calls do nothing while started; StopAll clears the flag.
                if (m_HasStarted)
                {
                    m_ServiceContext?.Logger.Info("Already started");
                    return;
                }

                try
                {
                    try
                    {
                        m_ServiceContext?.Logger.Info("m_RealTimeDataCollector.StartCollecting");
                        // From here on, ConsumeData may be called for each real-time event.
                        m_RealTimeDataCollector?.StartCollecting(this);
                    }
                    catch (Exception e)
                    {
                        m_ServiceContext?.Logger.Error("Cannot start RealTimeDataCollector, probably PC restart required");
                        m_ServiceContext?.Logger.Error("Exception: " + e.Message);
                        LogActiveETWSessions();
                        m_RealTimeDataCollector?.StopCollecting();
                        return;
                    }

                    // Disposing any previous timer prevents two timers from rotating files.
                    if (m_NewFile_Timer != null)
                    {
                        m_ServiceContext?.Logger.Info("Release m_NewFile_Timer");
                        m_NewFile_Timer.Stop();
                        m_NewFile_Timer.Dispose();
                        m_NewFile_Timer = null;
                    }
                    m_ServiceContext?.Logger.Info("Create m_NewFile_Timer");
                    // System.Timers.Timer raises Elapsed on a thread-pool thread, so CreateNewFile
                    // takes lock(this) itself.
                    m_NewFile_Timer = new Timer();
                    m_NewFile_Timer.Interval = m_NewFile_Timeout_mili;
                    m_NewFile_Timer.Elapsed += CreateNewFile;
                    // AutoReset keeps it firing every interval until StopAll disposes it.
                    m_NewFile_Timer.AutoReset = true;
                    m_NewFile_Timer.Enabled = true;


                    m_ServiceContext?.Logger.Info("m_FileDataCollector.StartCollecting");
                    m_FileDataCollector?.StartCollecting();
                    m_ServiceContext?.Logger.Info("Hci Data host started");
                }
                catch (Exception e)
                {
                    // This catch stops only the ETL collector; a real-time collector started above
                    // keeps running.
                    m_ServiceContext?.Logger.Info("Exception: " + e.Message);
                    m_FileDataCollector?.StopCollecting();
                    LogActiveETWSessions();
                }

                // Monitor locks are re-entrant, so this inner lock on the same object succeeds on
                // the thread that already holds it.
                lock (this)
                {
                    m_HasStarted = true;
                }

                m_ServiceContext?.Logger.Info("Done");
            }

        }

        /// <summary>
        /// Returns false while not started. Otherwise it optionally writes a PrinerelTrigger record
        /// and asks the db service whether hci_collector is enabled. If not, including when the
        /// query fails, it runs StopAll; when enabled, collection continues. The returned paths
        /// depend on m_use_etl_file and m_use_log_file, with a single empty string when neither is
        /// set.
        /// </summary>
        public StopResult StopHost()
        {
            m_ServiceContext?.Logger.Info("StopHost");
            lock (this)
            {
                if (!m_HasStarted)
                {
                    m_ServiceContext?.Logger.Info("Is not started yet");
                    return new StopResult(false, new string[] { "Is not started yet" });
                }
            }

            try
            {
                lock (this)
                {
                    // Null here means Init never ran, so there are no paths to report.
                    if (m_FileDataConfiguration == null)
                        return new StopResult(false, new string[] { "" });

                    if (LogPrinerelEvents) LogPrinerelStop();

                    // The db answer replaces the flag set by Configure.
                    m_is_enabled = GetIsEnabled();
                    m_ServiceContext?.Logger.Info($"StopHost is_enabled: {m_is_enabled}, current file: {m_FileDataConfiguration.FilePath}");

                    if (!m_is_enabled)
                    {
                        m_ServiceContext?.Logger.Info("Stopping all");
                        StopAll();
                    }
                    StopResult result = null;
                    if (m_use_etl_file && m_use_log_file)
                    {
                        result = new StopResult(true, new string[] { m_FileDataConfiguration.FilePath, m_OutputFilePath });
                    }
                    else if (m_use_etl_file)
                    {
                        result = new StopResult(true, new string[] { m_FileDataConfiguration.FilePath });
                    }
                    else if (m_use_log_file)
                    {
                        result = new StopResult(true, new string[] { m_OutputFilePath });
                    }
                    else
                    {
                        result = new StopResult(true, new string[] { "" });
                    }

                    return result;
                }
            }
            catch (Exception e)
            {
                m_ServiceContext?.Logger.Info($"Exception: {e}.");
                // Even after an exception the caller gets success with one empty path.
                return new StopResult(true, new string[] { "" });
            }
        }

        /// <summary>
        /// Single sink for every output record: each JSON line goes to the current .log file, the
        /// ETW logger and the msft_hci_data publisher channel. Holding lock(this) keeps lines whole
        /// and stops a rotation from swapping the writer mid-write. The file write is skipped while
        /// no writer is open. An exception in one sink skips the sinks after it for that line and
        /// is logged, not rethrown.
        /// </summary>
        public void WriteOutputData(string data)
        {
            try
            {
                lock (this)
                {
                    m_OutputWriter?.WriteLine(data);
                    m_HciEtwLogger?.LogStringMessage(data);
                    m_ServiceContext?.Publisher.PublishEvent(new PublishEventData<string>()
                    {
                        EventChannelName = "msft_hci_data",
                        Data = data
                    });
                }
            }
            catch (Exception e)
            {
                m_ServiceContext?.Logger.Info($"Exception: {e}.");
            }
        }

        /// <summary>
        /// Callback from the real-time collector for each event. Events failing FilterEvent are
        /// counted and dropped. Passing events become a JSON object holding the provider, the name
        /// (the filter's alias when set), the raw ticks, a formatted time, and the payload map with
        /// byte arrays turned into hex strings plus EventId. Any exception drops the event and is
        /// logged. After output, the method sleeps 50 ms when the measured CPU average exceeds 4,
        /// which blocks the calling thread and so slows consumption.
        /// </summary>
        public void ConsumeData(IRealTimeData data)
        {
            m_ev_in_cnt++;
            try
            {
                string eventAlias = "";

                if (!FilterEvent(data, ref eventAlias))
                    return;

                m_ev_out_cnt++;
                // Every 100th passed event logs the provider, event and counters.
                if (m_ev_out_cnt % 100 == 0)
                {
                    GC.SuppressFinalize(this);
                    m_ServiceContext?.Logger.Info($"ConsumeDa {data.ProviderGuid.ToString()} {data.EventId} {data.EventName}: {m_ev_in_cnt} {m_ev_out_cnt} {m_hi_cpu_sleep_cnt}");
                }

                // An empty alias keeps the ETW event name.
                string _EventName = "" == eventAlias ? data.EventName : eventAlias;
                // The text uses day/month/year order, unlike the month-first file names.
                string _FormattedDateTime = new DateTime(data.SystemTime.Ticks).ToString("dd/MM/yyyy HH:mm:ss.fff");
                var obj = new
                {
                    ProviderId = data.ProviderGuid.ToString(),
                    EventName = _EventName,
                    Timestamp = data.SystemTime.Ticks,
                    DateTime = _FormattedDateTime,
                    Data = data.PayloadsMap.ToDictionary(
                        pair => pair.Key,
                        pair => (pair.Value is byte[] bytes) ? bytes.ToHexStringFlat() : pair.Value)
                };

                // Dictionary.Add throws if the payload already has an EventId key, and the catch
                // below then drops the event.
                obj.Data.Add("EventId", data.EventId);
                string output = JsonConvert.SerializeObject(obj);
                WriteOutputData(output);

                // The lock guards only the read; the sleep happens outside it so MesureProcCPU is
                // not held up.
                bool hiCpu = false;
                lock (m_lock_average_cpu)
                {
                    hiCpu = m_average_cpu > 4;
                }
                if (hiCpu)
                {
                    m_hi_cpu_sleep_cnt++;
                    Thread.Sleep(50);
                }

            }
            catch (Exception e)
            {
                m_ServiceContext?.Logger.Error("exception: " + e.Message);
            }
        }

        /// <inheritdoc />
        public StopResult StopAll()
        {
            lock (this)
            {
                m_ServiceContext?.Logger.Info("");
                if (!m_HasStarted)
                {
                    m_ServiceContext?.Logger.Info("Is not started yet");
                    return new StopResult(true, Enumerable.Empty<string>());
                }

                try
                {
                    if (m_NewFile_Timer != null)
                    {
                        m_NewFile_Timer.Stop();
                        m_NewFile_Timer.Dispose();
                        m_NewFile_Timer = null;
                    }

                    m_ServiceContext?.Logger.Info("call m_FileDataCollector?.StopCollecting");
                    m_FileDataCollector?.StopCollecting();

                    m_ServiceContext?.Logger.Info("call m_RealTimeDataCollector?.StopCollecting");
                    m_RealTimeDataCollector?.StopCollecting();

                }
                catch (Exception e)
                {
                    m_ServiceContext?.Logger.Error($"Exception: {e}.");
                }

                m_RealTimeDataCollector = null;
                m_FileDataCollector = null;
                m_HasStarted = false;

                m_ServiceContext?.Logger.Info("Hci Data host StopAll Done.");

                return new StopResult(true, Enumerable.Empty<string>());
            }
        }

        /// <inheritdoc />
        public OperationMessage GetConfig() => new OperationMessage { Result = true, Message = m_Config };

        /// <inheritdoc />
        public OperationMessage SetConfig(string config)
        {
            // Parses the JSON as a map from provider GUID to ProviderDetails, rebuilds m_Providers
            // from its keys, stores the text for GetConfig and calls Init. A parse failure leaves
            // the previous map in place and returns Result false. The success reply does not
            // reflect whether Init built the collectors, since Init only logs its own failures.
            try
            {
                OperationMessage retVal = null;
                lock (this)
                {
                    m_ProvidersFilters =
                        JsonConvert.DeserializeObject<Dictionary<Guid, ProviderDetails>>(config);

                    // Cleared and refilled in place rather than replaced, because Init locks on
                    // this same list object.
                    m_Providers.Clear();
                    foreach (var providersFilter in m_ProvidersFilters)
                    {
                        m_Providers.Add(providersFilter.Key);
                    }
                }

                // Stored only after the map has been applied, so GetConfig never reports text that
                // failed to parse.
                m_Config = config;

                Init();

                retVal = new OperationMessage
                {
                    Result = true,
                    Message = "Configuration applied successfully."
                };

                return retVal;
            }
            catch (Exception)
            {
                return new OperationMessage { Result = false, Message = "Exception " };
            }
        }

        /// <summary>
        /// Stores the preset name and the enable flag under the lock; StopHost later replaces the
        /// flag with the db value.
        /// </summary>
        public void Configure(string preset, bool is_enabled)
        {
            try
            {
                lock (this)
                {
                    m_ServiceContext?.Logger.Info($"preset: {preset}, is_enabled: {is_enabled}");
                    m_preset = preset;
                    m_is_enabled = is_enabled;
                }
            }
            catch (Exception e)
            {
                m_ServiceContext?.Logger.Error($"Exception: {e}.");
            }
        }

        #region private methods
        /// <summary>
        /// Returns true when the event should be output, and sets eventAlias from the matching
        /// filter. A provider whose Events map is null passes every event. Otherwise filters are
        /// tried in dictionary order, and the first one whose EventName is empty or equals the
        /// event name, and whose key conditions all hold, wins. An empty Events map, or no passing
        /// filter, rejects the event.
        /// </summary>
        private bool FilterEvent(IRealTimeData data, ref string eventAlias)
        {
            Dictionary<int, FilterClass> eventFilters = null;
            lock (this)
            {
                // The indexer throws when the event's provider is absent from the map;
                // ConsumeData's catch then drops the event.
                eventFilters = m_ProvidersFilters[data.ProviderGuid].Events;
            }
            if (eventFilters == null) return true;

            foreach (var evFilter in eventFilters)
            {
                string evName = evFilter.Value.EventName;
                if (string.IsNullOrEmpty(evName) || evName == data.EventName)
                {
                    bool filteredIn = true;
                    // A filter with no key conditions leaves filteredIn true, so it accepts any
                    // event with a matching name. A missing payload key fails its condition.
                    foreach (var filterKey in evFilter.Value.EventFilters)
                    {
                        if (!data.PayloadsMap.ContainsKey(filterKey.Value.FilterKeyName))
                            filteredIn = false;
                        else
                        {
                            // Byte arrays compare as uppercase hex with the dashes removed, so {
                            // 0x0A, 0xFF } becomes 0AFF; other values use ToString.
                            string payloadVal = data.PayloadsMap[filterKey.Value.FilterKeyName].GetType().Name == "Byte[]"
                                ? BitConverter.ToString((byte[])data.PayloadsMap[filterKey.Value.FilterKeyName]).Replace("-", "")
                                : data.PayloadsMap[filterKey.Value.FilterKeyName].ToString();
                            switch (filterKey.Value.FilterKeyType)
                            {
                                // Exist needs only the key, which is already confirmed above.
                                case FilterKeyClass.FilterKeyTypeEnum.Exist:
                                    if (!data.PayloadsMap.ContainsKey(filterKey.Value.FilterKeyName))
                                        filteredIn = false;
                                    break;
                                // Equals compares the whole text, case-sensitive.
                                case FilterKeyClass.FilterKeyTypeEnum.Equals:
                                    if (!data.PayloadsMap.ContainsKey(filterKey.Value.FilterKeyName) ||
                                        payloadVal != filterKey.Value.FilterKeyVal)
                                        filteredIn = false;
                                    break;
                                case FilterKeyClass.FilterKeyTypeEnum.StartsWith:
                                    if (!data.PayloadsMap.ContainsKey(filterKey.Value.FilterKeyName) ||
                                        !payloadVal.StartsWith(filterKey.Value.FilterKeyVal))
                                        filteredIn = false;
                                    break;
                                case FilterKeyClass.FilterKeyTypeEnum.Contains:
                                    if (!data.PayloadsMap.ContainsKey(filterKey.Value.FilterKeyName) ||
                                        !payloadVal.Contains(filterKey.Value.FilterKeyVal))
                                        filteredIn = false;
                                    break;
                                case FilterKeyClass.FilterKeyTypeEnum.EndsWith:
                                    if (!data.PayloadsMap.ContainsKey(filterKey.Value.FilterKeyName) ||
                                        !payloadVal.EndsWith(filterKey.Value.FilterKeyVal))
                                        filteredIn = false;
                                    break;
                                // FilterKeyVal is used as a regex pattern; it may match anywhere
                                // in the value unless it is anchored.
                                case FilterKeyClass.FilterKeyTypeEnum.RegEx:
                                    if (!data.PayloadsMap.ContainsKey(filterKey.Value.FilterKeyName))
                                        filteredIn = false;
                                    else
                                    {
                                        var match = System.Text.RegularExpressions.Regex.Match(payloadVal,
                                            filterKey.Value.FilterKeyVal);
                                        if (!match.Success)
                                            filteredIn = false;
                                    }
                                    break;
                                default:
                                    // An unknown filter type throws out of FilterEvent, and
                                    // ConsumeData drops the event.
                                    throw new ArgumentOutOfRangeException();
                            }

                            // Stops checking this filter at the first failing condition.
                            if (!filteredIn)
                            {
                                break;
                            }
                        }
                    }

                    if (filteredIn)
                    {
                        // Returns at the first passing filter, so later filters cannot replace its
                        // alias.
                        eventAlias = evFilter.Value.EventAlias;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Timer callback that rotates the outputs each day. It builds a new timestamped name and
        /// opens a new .log file, then stops the ETL collector and rebuilds it from the stored
        /// configuration with a new .etl path. The real-time collector and its session are
        /// untouched. Everything runs under lock(this), so output writes wait until the rotation
        /// finishes, and a tick after StopAll returns early.
        /// </summary>
        private void CreateNewFile(Object source, ElapsedEventArgs e)
        {
            lock (this)
            {
                m_ServiceContext?.Logger.Info("");
                if (!m_HasStarted)
                    return;

                try
                {
                    m_FileName = $"prinerel-msft-filter-{Environment.MachineName}_{DateTime.Now:MM-dd-yyyy_HH-mm-ss_fff}";
                    m_ServiceContext?.Logger.Info(m_FileName);

                    SwitchToNewLogFile();

                    // Without an ETL collector, only the .log file rotates.
                    if (m_FileDataCollector == null) return;

                    m_ServiceContext?.Logger.Info("StopCollecting");
                    m_FileDataCollector.StopCollecting();
                    // Nulled before rebuilding so that, if the factory throws, no stopped
                    // collector stays referenced.
                    m_FileDataCollector = null;

                    if (m_FileDataConfiguration != null)
                        m_FileDataConfiguration.FilePath =
                            Path.Combine(m_PrinerelTempPath, m_FileName + ".etl");

                    m_ServiceContext?.Logger.Info("FilePath " + m_FileDataConfiguration?.FilePath);

                    // If this throws, the catch below leaves m_FileDataCollector null, and later
                    // rotations switch only the .log file.
                    m_FileDataCollector = m_DataCollectorFactory.GetEtlFileCollector(m_FileDataConfiguration);

                    m_ServiceContext?.Logger.Info("StartCollecting");
                    m_FileDataCollector?.StartCollecting();
                    m_ServiceContext?.Logger.Info("Done");
                }
                catch (Exception exception)
                {
                    m_ServiceContext?.Logger.Info("Exception: " + exception.Message + ".");
                }
            }
        }

        /// <summary>
        /// Resolves the output directory by asking the db service's get endpoint for
        /// temp_output_path. A non-empty answer is kept; otherwise m_TempDirFallBack is used. When
        /// the service cannot be resolved, the method returns with the path still empty, so the
        /// next call tries again and Path.Combine yields bare file names relative to the working
        /// directory.
        /// </summary>
        private void GetTempDir()
        {
            if (m_PrinerelTempPath.Length > 0) return;

            ServiceProviderConfiguration config = new ServiceProviderConfiguration
            {
                ServiceName = "db",
                ServiceResolveTimeOut = TimeSpan.FromSeconds(5)
            };

            try
            {
                WtfPlugin.Net.Api.Service.Proxy.IWtfServiceProxy dbService = m_ServiceContext?.ServiceProvider.GetService(ref config);

                if (dbService == null)
                {
                    return;
                }
                var callData = new CallData
                {
                    EndPointUrl = "get",
                    CallTimeOut = TimeSpan.FromSeconds(60)
                };
                var jObj = new JObject();
                jObj["key"] = "temp_output_path";
                var callResult = dbService.Call<string, JObject>(callData, jObj);

                // An empty string from db counts as no answer.
                if (callResult != null && !callResult.HasError && callResult.Data.Length > 0)
                {
                    m_PrinerelTempPath = callResult.Data;
                }
                else
                {
                    m_PrinerelTempPath = m_TempDirFallBack;
                }
            }
            catch (Exception e)
            {
                m_PrinerelTempPath = m_TempDirFallBack;
                m_ServiceContext?.Logger.Info($"Exception: {e}.");
            }
        }
        /// <summary>
        /// Asks the actors service to log the ETW sessions currently running; StartHost calls it
        /// when a session fails to start. The reply is ignored, and any failure is only logged.
        /// </summary>
        private void LogActiveETWSessions()
        {
            ServiceProviderConfiguration config = new ServiceProviderConfiguration
            {
                ServiceName = "actors",
                ServiceResolveTimeOut = TimeSpan.FromSeconds(5)
            };

            try
            {
                WtfPlugin.Net.Api.Service.Proxy.IWtfServiceProxy actorsService = m_ServiceContext?.ServiceProvider.GetService(ref config);
                if (actorsService == null)
                    return;

                var callData = new CallData
                {
                    EndPointUrl = "log_active_etw_sessions",
                    CallTimeOut = TimeSpan.FromSeconds(30)
                };

                actorsService.Call<OperationMessage, OperationMessage>(callData, new OperationMessage());
            }
            catch (Exception e)
            {
                m_ServiceContext?.Logger.Info($"Exception: {e}.");
            }
        }

        /// <summary>
        /// Closes the current .log file and opens m_PrinerelTempPath/m_FileName.log.
        /// FileMode.Create truncates an existing file with that name, FileShare.ReadWrite lets
        /// other processes read it while it is written, and AutoFlush pushes each WriteLine to the
        /// stream. On failure the exception is logged and the writer stays null, so WriteOutputData
        /// skips the file.
        /// </summary>
        private void SwitchToNewLogFile()
        {
            try
            {
                m_ServiceContext?.Logger.Info("");
                CloseLogFile();
                m_ServiceContext?.Logger.Info("create new file");
                m_OutputFilePath = Path.Combine(m_PrinerelTempPath, m_FileName + ".log");
                m_ServiceContext?.Logger.Info("m_OutputFilePath: " + m_OutputFilePath);

                {
                    // Both callers hold lock(this), so no output line interleaves with the switch.
                    m_OutputFile = File.Open(m_OutputFilePath, FileMode.Create, FileAccess.Write,
                        FileShare.ReadWrite);
                    m_OutputWriter = new StreamWriter(m_OutputFile) { AutoFlush = true };
                }
                m_ServiceContext?.Logger.Info("done");
            }
            catch (Exception e)
            {
                m_ServiceContext?.Logger.Info($"Exception: {e}.");
            }
        }

        /// <summary>
        /// Flushes and closes the writer and the stream, then nulls both even if closing threw. It
        /// returns at once when no file is open, so a second call does nothing.
        /// </summary>
        private void CloseLogFile()
        {
            m_ServiceContext?.Logger.Debug("");

            if (m_OutputFile == null) return;

            lock (this)
            {
                try
                {
                    m_ServiceContext?.Logger.Debug("Flush");
                    m_OutputWriter?.Flush();
                    m_OutputFile?.Flush();

                    m_ServiceContext?.Logger.Debug("Close");
                    m_OutputWriter?.Close();
                    m_OutputFile?.Close();
                }
                catch (Exception e)
                {
                    m_ServiceContext?.Logger.Error(e);
                }

                m_OutputFile = null;
                m_OutputWriter = null;
                m_ServiceContext?.Logger.Debug("done");
            }
        }

        /// <summary>
        /// Returns true when the event's provider and ID are listed in m_TelemetryFilters and the
        /// HID path accepts the event. Other listed events return false, and exceptions are logged
        /// and give false.
        /// </summary>
        protected bool GatherTelemetry(ref IRealTimeData data)
        {
            try
            {
                if (!m_TelemetryFilters.ContainsKey(data.ProviderGuid))
                    return false;

                if (!m_TelemetryFilters[data.ProviderGuid].Contains(data.EventId))
                    return false;

                if (HID_EVENT_ID == data.EventId)
                    return Gather_HID_Telemetry(ref data);
            }
            catch (Exception e)
            {
                m_ServiceContext?.Logger.Info($"Exception: {e}");
            }

            return false;
        }

        /// <summary>
        /// Counts dumped telemetry records; each dump prints the count to the console.
        /// </summary>
        private int telemetry_cnt = 0;

        /// <summary>
        /// Telemetry per connection handle; events without a Connection_Handle payload share key 0.
        /// </summary>
        private Dictionary<Int64, HID_Telemetry> hid_telemetry = new Dictionary<Int64, HID_Telemetry>();

        /// <summary>
        /// Aggregates HID traffic per connection. The first event for a handle only creates its
        /// record. A later event within 1 s of the previous one extends the burst: it updates the
        /// end time, duration, PDU total and bit rate, and counts the gap in the in-active
        /// histogram. A gap over 1 s ends the burst: its duration goes into the activity histogram,
        /// the record is dumped, a new burst starts at this event, and the gap goes into the idle
        /// histogram.
        /// </summary>
        private bool Gather_HID_Telemetry(ref IRealTimeData data)
        {
            if (!data.PayloadsMap.ContainsKey(HID_CHANNEL_ID_KEY))
                return false;

            // TryGetValue overwrites this placeholder, and the variable is reused for the two
            // optional payloads below.
            object payload = new object();
            data.PayloadsMap.TryGetValue(HID_CHANNEL_ID_KEY, out payload);
            // Convert.ToInt32 throws on a non-numeric value, and GatherTelemetry catches it.
            if (Convert.ToInt32(payload) != HID_CHANNEL)
                return false;

            Int64 conn_hndl = 0;
            if (data.PayloadsMap.ContainsKey(HID_CONNECTION_HANDLE))
            {
                if (data.PayloadsMap.TryGetValue(HID_CONNECTION_HANDLE, out payload))
                    conn_hndl = Convert.ToInt64(payload);
            }

            Int64 ts = data.SystemTime.Ticks;

            UInt64 pdu_len = 0;
            if (data.PayloadsMap.ContainsKey(HID_PDU_LENGTH))
            {
                if (data.PayloadsMap.TryGetValue(HID_PDU_LENGTH, out payload))
                    pdu_len = (UInt64)Convert.ToInt64(payload);
            }

            // A first event returns true without touching the histograms, because its gap has no
            // predecessor.
            if (!hid_telemetry.ContainsKey(conn_hndl))
            {
                var ht = new HID_Telemetry();
                ht.Init(conn_hndl, ts, pdu_len);
                ht.InitIdleHistogram();
                ht.InitActivityHistogram();
                hid_telemetry.Add(conn_hndl, ht);
                return true;
            }

            HID_Telemetry telemetry = hid_telemetry[conn_hndl];

            // Gap since this connection's previous event, in 100 ns ticks.
            Int64 dt = ts - telemetry.end_ts;
            if (dt > ONE_SEC_IN_100_NANO)
            {
                // Counted before the reset below; Init leaves idle_cnt alone, so it keeps growing
                // across bursts.
                telemetry.idle_cnt++;

                //dump telemetry
                Int64 index = (Int64)Math.Min(ACTIVITY_HISTOGRAM_SIZE - 1, telemetry.activity_duration / telemetry.activity_resolution);
                // The index above is the duration divided by 2 s, capped at 24. A 5 s burst gives
                // 50,000,000 / 20,000,000 = 2.5, and the float from Math.Min truncates to bucket
                // 2.
                telemetry.activity_histogram[index] += 1;

                // The struct is passed by value, so the unit scaling inside DumpTelemetry does not
                // alter the stored record.
                DumpTelemetry(ref data, telemetry);

                //new session
                telemetry.Init(conn_hndl, ts, pdu_len);

                // Gap in 20 s buckets, capped at 14. A 45 s gap gives 450,000,000 / 200,000,000 =
                // 2, and any gap just over 1 s falls in bucket 0.
                Int64 idle_idx = Math.Min(IDLE_HISTOGRAM_SIZE - 1, (int)(dt / telemetry.idle_resolution));
                telemetry.idle_histogram[idle_idx] += 1;
                if (telemetry.idle_cnt > HID_IDLE_EV_MAX)
                {
                    telemetry.InitIdleHistogram();
                }
            }
            else
            {
                telemetry.end_ts = ts;
                // Span from burst start to this event, plus one 7.5 ms period. Events at 0 and 15
                // ms give 150,000 + 75,000 = 225,000 ticks.
                telemetry.activity_duration = ts - telemetry.start_ts + HID_SEQ_PERIOD;
                telemetry.total_pdu_len += pdu_len;
                // PDU total per tick over the same span. A total of 600 over 925,000 + 75,000 =
                // 1,000,000 ticks gives 0.0006, which DumpTelemetry turns into 6,000 per second.
                telemetry.bit_rate = ((float)telemetry.total_pdu_len / (telemetry.end_ts - telemetry.start_ts + HID_SEQ_PERIOD));
                // Gap in 7.5 ms buckets, capped at 9; a 15 ms gap is 150,000 ticks, which gives
                // bucket 2.
                Int64 idx = Math.Min(ACTIVE_HISTOGRAM_SIZE - 1, dt / HID_SEQ_PERIOD);
                telemetry.in_active_histogram[idx] += 1;
            }

            // Writes the modified copy back, since the dictionary holds the struct by value.
            hid_telemetry[conn_hndl] = telemetry;

            return true;
        }

        /// <summary>
        /// Converts the per-tick bit rate to per second and the duration from ticks to seconds. It
        /// then serializes the struct's public fields and wraps the result as the Record of a
        /// PrinerelTelemetry record, stamped with the triggering event's time. The Record value is
        /// itself a JSON string.
        /// </summary>
        private void DumpTelemetry(ref IRealTimeData data, HID_Telemetry telemetry)
        {
            telemetry.bit_rate = telemetry.bit_rate * HID_CALC_PERIOD;
            telemetry.activity_duration = telemetry.activity_duration / HID_CALC_PERIOD;
            var telemetry_output = JsonConvert.SerializeObject(telemetry);
            var _NFormattedDateTime = new DateTime(data.SystemTime.Ticks).ToString("dd/MM/yyyy HH:mm:ss.fff");
            var _NEventName = "PrinerelTelemetry";
            var obj = new
            {
                ProviderId = data.ProviderGuid.ToString(),
                EventName = _NEventName,
                Timestamp = data.SystemTime.Ticks,
                DateTime = _NFormattedDateTime,
                Data = new Dictionary<string, object>
                {
                    ["Record"] = telemetry_output
                }
            };
            var output = JsonConvert.SerializeObject(obj);
            WriteOutputData(output);
            // Prints the count before incrementing it.
            Console.WriteLine(telemetry_cnt++);
        }
        #endregion


        /// <summary>
        /// Fetches system_info from the db service with a 1 s resolve timeout and caches it in
        /// m_SystemInfo. Returns null when the service or the reply is missing; exceptions from the
        /// call are not caught here and reach the caller.
        /// </summary>
        private JObject GetSystemInfo()
        {
            ServiceProviderConfiguration config = new ServiceProviderConfiguration
            {
                ServiceName = "db",
                ServiceResolveTimeOut = TimeSpan.FromSeconds(1)
            };

            var dbService = m_ServiceContext?.ServiceProvider.GetService(ref config);
            if (dbService == null)
            {
                m_ServiceContext?.Logger.Info("Cannot resolve db");
                return null;
            }

            var jObj = new JObject();
            jObj["key"] = "system_info";
            m_ServiceContext?.Logger.Info($"db get {jObj["key"]}");
            var resp = dbService.Call<JObject, JObject>(new CallData { EndPointUrl = "get", CallTimeOut = TimeSpan.FromSeconds(10) }, jObj);
            if (resp == null)
            {
                m_ServiceContext?.Logger.Info("cannot get system_info from db");
                return null;
            }

            m_SystemInfo = resp.Data;
            return m_SystemInfo;
        }


        /// <summary>
        /// Writes a PrinerelTrigger record with no Data field through WriteOutputData, using
        /// DateTime.Now for both the ticks and the text.
        /// </summary>
        private void LogPrinerelStop()
        {
            m_ServiceContext?.Logger.Debug("");

            // Same provider ID as the firmware-source PrinerelFolderReady record.
            var NEventId = "1F243412-D185-4C47-8B2E-805F9B0833F3";
            var NTimestamp = DateTime.Now;
            // The time of the most recent trigger is kept so the next PrinerelFolderReady record can
            // refer to it.
            m_LastTrigger = NTimestamp.ToString("dd/MM/yyyy HH:mm:ss.fff");
            var NFormattedDateTime = new DateTime(NTimestamp.Ticks).ToString("dd/MM/yyyy HH:mm:ss.fff");
            var NEventName = "PrinerelTrigger";
            var obj = new
            {
                ProviderId = NEventId,
                EventName = NEventName,
                Timestamp = NTimestamp.Ticks,
                DateTime = NFormattedDateTime
            };
            var output = JsonConvert.SerializeObject(obj);
            WriteOutputData(output);
        }

        /// <summary>
        /// Returns the latest_bt_fw_evnt object from db, or null when the service, the reply or the
        /// call fails.
        /// </summary>
        private JObject GetLatestBtFwEvent()
        {
            try
            {
                m_ServiceContext?.Logger.Info("");

                ServiceProviderConfiguration config = new ServiceProviderConfiguration
                {
                    ServiceName = "db",
                    ServiceResolveTimeOut = TimeSpan.FromSeconds(3)
                };

                var dbService = m_ServiceContext?.ServiceProvider.GetService(ref config);
                if (dbService == null)
                {
                    m_ServiceContext?.Logger.Info("Cannot resolve db");
                    return null;
                }

                var jObj = new JObject();
                jObj["key"] = "latest_bt_fw_evnt";
                m_ServiceContext?.Logger.Info($"db get {jObj["key"]}");
                var resp = dbService.Call<JObject, JObject>(new CallData { EndPointUrl = "get", CallTimeOut = TimeSpan.FromSeconds(5) }, jObj);

                if (resp == null) return null;

                m_ServiceContext?.Logger.Info($"resp.Data: {resp.Data}");
                return resp.Data;
            }
            catch (Exception e)
            {
                m_ServiceContext?.Logger.Info($"Exception: {e}.");
                return null;
            }
        }

        /// <summary>
        /// Same lookup as GetLatestBtFwEvent, for the latest_bt_host_evnt key.
        /// </summary>
        private JObject GetLatestBtHostEvent()
        {
            try
            {
                m_ServiceContext?.Logger.Info("");

                ServiceProviderConfiguration config = new ServiceProviderConfiguration
                {
                    ServiceName = "db",
                    ServiceResolveTimeOut = TimeSpan.FromSeconds(3)
                };

                var dbService = m_ServiceContext?.ServiceProvider.GetService(ref config);
                if (dbService == null)
                {
                    m_ServiceContext?.Logger.Info("Cannot resolve db");
                    return null;
                }

                var jObj = new JObject();
                jObj["key"] = "latest_bt_host_evnt";
                m_ServiceContext?.Logger.Info($"db get {jObj["key"]}");
                var resp = dbService.Call<JObject, JObject>(new CallData { EndPointUrl = "get", CallTimeOut = TimeSpan.FromSeconds(5) }, jObj);
                if (resp == null) return null;

                m_ServiceContext?.Logger.Info($"resp.Data: {resp.Data}");
                return resp.Data;
            }
            catch (Exception e)
            {
                m_ServiceContext?.Logger.Info($"Exception: {e}.");
                return null;
            }
        }

        /// <summary>
        /// Writes a PrinerelFolderReady record for a finished dump folder. The folder name picks
        /// the source and the reason. The matching latest BT event and the db system info are then
        /// merged in as scalar fields, and the record goes through WriteOutputData. An exception
        /// outside the per-key catches skips the record and is logged.
        /// </summary>
        protected internal void LogPrinerelFolderReady(string dataFolder)
        {
            try
            {
                // These defaults describe an automatic firmware dump with no reason; they are used
                // when the folder name matches none of the patterns below.
                string source = "FW";
                string type = "auto";
                string dumpReason = "";
                var NEventId = "1F243412-D185-4C47-8B2E-805F9B0833F3";

                JObject latestFwEv = null;

                m_ServiceContext?.Logger.Debug("");
                // Checked first, so a name holding both a host code and 6050 or 6666 counts as a
                // host dump. Host dumps switch the provider ID and pull the latest host event.
                if (dataFolder.Contains("_520") ||
                    dataFolder.Contains("_530") ||
                    dataFolder.Contains("_540") ||
                    dataFolder.Contains("_550") ||
                    dataFolder.Contains("_560") ||
                    dataFolder.Contains("_570"))
                {
                    //host event
                    m_ServiceContext?.Logger.Debug("Host event");
                    source = "HOST";
                    NEventId = "A2CC0E88-0753-4E5E-83A4-B8A789F53FB1";
                    latestFwEv = GetLatestBtHostEvent();
                    dumpReason = "BT_HOST";
                }
                else if (dataFolder.Contains("6050"))
                {
                    // manual
                    type = "manual";
                    dumpReason = "6050";
                }
                else if (dataFolder.Contains("6666"))
                {
                    // 6666 folders keep the FW and auto defaults and add the latest firmware
                    // event.
                    latestFwEv = GetLatestBtFwEvent();
                    dumpReason = "6666";
                }

                m_ServiceContext?.Logger.Debug("prepare PrinerelFolderReady");
                // Base fields. The merges below use Add, so an incoming key already present here
                // throws, is logged, and the existing value is kept.
                var data = new Dictionary<string, object>
                {
                    {"PrinerelTriggerTime", m_LastTrigger},
                    {"Source", source},
                    { "Folder", dataFolder},
                    {"DumpType", type}
                };

                if (latestFwEv != null)
                {
                    foreach (var item in latestFwEv)
                    {
                        // Only integer, string and boolean tokens are copied; floats, objects,
                        // arrays and nulls are skipped.
                        if (item.Value?.Type is JTokenType.Integer
                            || item.Value?.Type is JTokenType.String
                            || item.Value?.Type is JTokenType.Boolean)
                        {
                            try
                            {
                                data.Add(item.Key, item.Value);

                                // A TriggerReason in the latest event replaces the DumpReason
                                // derived from the folder name.
                                if (item.Key == "TriggerReason")
                                    dumpReason = item.Value.ToString();

                            }
                            catch (Exception e)
                            {
                                m_ServiceContext?.Logger.Error("Latest ev data.Add key: " + item.Key + " exception: " + e.Message);
                            }
                        }

                    }
                }

                // Added after the merge so that it reflects any TriggerReason.
                data.Add("DumpReason", dumpReason);

                // Fetched fresh for every record.
                m_SystemInfo = GetSystemInfo();

                if (m_SystemInfo != null)
                {
                    foreach (var item in m_SystemInfo)
                    {
                        if (item.Value?.Type is JTokenType.Integer
                            || item.Value?.Type is JTokenType.String
                            || item.Value?.Type is JTokenType.Boolean)
                        {
                            try
                            {
                                data.Add(item.Key, item.Value);
                            }
                            catch (Exception e)
                            {
                                m_ServiceContext?.Logger.Error("system_info data.Add key: " + item.Key + " exception: " + e.Message);
                            }
                        }
                    }
                }

                m_ServiceContext?.Logger.Debug("folder_ev");
                var NEventName = "PrinerelFolderReady";
                // Uses the current time, not the dump time or the trigger time.
                var NFormattedDateTime = new DateTime(DateTime.Now.Ticks).ToString("dd/MM/yyyy HH:mm:ss.fff");
                var obj = new
                {
                    ProviderId = NEventId,
                    EventName = NEventName,
                    Timestamp = DateTime.Now.Ticks,
                    DateTime = NFormattedDateTime,
                    Data = data
                };
                m_ServiceContext?.Logger.Debug("SerializeObject");
                var output = JsonConvert.SerializeObject(obj);
                WriteOutputData(output);
                m_ServiceContext?.Logger.Debug("done");
            }
            catch (Exception e)
            {
                m_ServiceContext?.Logger.Error("LogPrinerelFolderReady exception: " + e.Message);
            }
        }

        /// <summary>
        /// Reads collectors_current_config from db, expected as an array of objects, and returns
        /// the is_enabled value of the entry whose deploy_name is hci_collector; with several such
        /// entries, the last one wins. A missing service, reply or entry, or any exception such as
        /// a non-object item, yields false, which makes StopHost stop everything.
        /// </summary>
        private bool GetIsEnabled()
        {
            try
            {
                ServiceProviderConfiguration config = new ServiceProviderConfiguration
                {
                    ServiceName = "db",
                    ServiceResolveTimeOut = TimeSpan.FromSeconds(1)
                };
                var dbService = m_ServiceContext?.ServiceProvider.GetService(ref config);
                if (dbService == null)
                {
                    m_ServiceContext?.Logger.Info("Cannot resolve db");
                    return false;
                }

                var jObj = new JObject();
                jObj["key"] = "collectors_current_config";
                m_ServiceContext?.Logger.Info($"db get {jObj["key"]}");
                var resp = dbService.Call<JArray, JObject>(new CallData { EndPointUrl = "get", CallTimeOut = TimeSpan.FromSeconds(10) }, jObj);
                if (resp == null)
                {
                    m_ServiceContext?.Logger.Info("cannot get collectors_current_config from db");
                    return false;
                }
                bool _is_enabled = false;

                foreach (var item in resp.Data)
                {
                    JObject jitem = (JObject)item;
                    if ("hci_collector" == jitem["deploy_name"].Value<string>())
                    {
                        _is_enabled = jitem["is_enabled"].Value<bool>();
                    }
                }

                return _is_enabled;
            }
            catch (Exception e)
            {
                m_ServiceContext?.Logger.Info($"Exception: {e}");
                return false;
            }
        }

        /// <summary>
        /// Repeatedly measures this process's average CPU through ProcCpuCounter and publishes the
        /// value for ConsumeData's throttle. It occupies the caller's thread until
        /// m_keep_mesure_cpu is cleared, and the flag is re-checked only between measurements.
        /// </summary>
        private void MesureProcCPU()
        {
            while (m_keep_mesure_cpu)
            {
                float _avg_cpu = ProcCpuCounter.GetAvarageCpu("WtfBox.Net", Process.GetCurrentProcess().Id, 5000, 200);

                lock (m_lock_average_cpu)
                {
                    // Each measurement replaces the previous one; no smoothing is done across
                    // iterations here.
                    m_average_cpu = _avg_cpu;
                }

                m_ServiceContext?.Logger.Info($"average_cpu: {_avg_cpu}");

            }
        }
    }
}
