// Stand-in for the TraceEvent package's ETW session controller (ETW cannot run here). Sessions are kept by
// name in this process; a real-time source of the same name reads through it. A session given a file name
// records: from its first EnableProvider it copies the enabled providers' events from its events file (see
// ReplayFeed.ForSession) to that file as JSON lines, following the events file until Stop. With MultiFileMB
// set, it writes numbered files beside it ("trace_1.etl", "trace_2.etl", ...) of at most that size.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Microsoft.Diagnostics.Tracing.Session
{
    [Flags]
    public enum TraceEventSessionOptions
    {
        Create = 1,
    }

    public class TraceEventProviderOptions
    {
        public IList<int> EventIDsToDisable { get; set; }

        public IList<int> EventIDsToEnable { get; set; }
    }

    public sealed class TraceEventSession : IDisposable
    {
        private static readonly ConcurrentDictionary<string, TraceEventSession> s_Sessions = new ConcurrentDictionary<string, TraceEventSession>();

        private readonly ConcurrentDictionary<Guid, TraceEventProviderOptions> m_Providers = new ConcurrentDictionary<Guid, TraceEventProviderOptions>();
        private readonly string m_EventsFile;
        private readonly object m_WriteLock = new object();
        private Thread m_Recorder;
        private StreamWriter m_Writer;
        private int m_FileNumber;
        private volatile bool m_Stopped;

        public TraceEventSession(string sessionName, TraceEventSessionOptions options = TraceEventSessionOptions.Create)
            : this(sessionName, null, options)
        {
        }

        /// <summary>
        /// Replaces a running session of the same name, as Create does.
        /// </summary>
        public TraceEventSession(string sessionName, string fileName, TraceEventSessionOptions options = TraceEventSessionOptions.Create)
        {
            SessionName = sessionName;
            FileName = fileName;
            if (fileName != null)
            {
                m_EventsFile = ReplayFeed.ForSession(sessionName);
            }
            if (s_Sessions.TryGetValue(sessionName, out var running))
            {
                running.Stop(true);
            }
            s_Sessions[sessionName] = this;
        }

        public string SessionName { get; }
        public string FileName { get; }
        public float CpuSampleIntervalMSec { get; set; }
        public int BufferQuantumKB { get; set; }
        public int BufferSizeMB { get; set; }
        public int CircularBufferMB { get; set; }
        public int MultiFileMB { get; set; }
        public int EnableProviderTimeoutMSec { get; set; }

        internal bool IsActive => !m_Stopped;

        /// <summary>
        /// Returns whether the provider was already enabled.
        /// </summary>
        public bool EnableProvider(Guid providerGuid, TraceEventLevel providerLevel = TraceEventLevel.Verbose, ulong matchAnyKeywords = ulong.MaxValue, TraceEventProviderOptions options = null)
        {
            var wasEnabled = m_Providers.ContainsKey(providerGuid);
            m_Providers[providerGuid] = options ?? new TraceEventProviderOptions();
            lock (m_WriteLock)
            {
                if (FileName != null && m_Recorder == null && !m_Stopped)
                {
                    var recorder = new Thread(Record) { IsBackground = true, Name = "TraceEventSession " + SessionName };
                    recorder.Start();
                    m_Recorder = recorder;
                }
            }
            return wasEnabled;
        }

        public void Flush()
        {
            lock (m_WriteLock)
            {
                m_Writer?.Flush();
            }
        }

        /// <summary>
        /// Ends the session: a recording session first copies what its events file holds by now.
        /// </summary>
        public bool Stop(bool noThrow = false)
        {
            Thread recorder;
            lock (m_WriteLock)
            {
                m_Stopped = true;
                recorder = m_Recorder;
            }
            recorder?.Join();
            lock (m_WriteLock)
            {
                m_Writer?.Dispose();
                m_Writer = null;
            }
            s_Sessions.TryRemove(new KeyValuePair<string, TraceEventSession>(SessionName, this));
            return true;
        }

        public void Dispose()
        {
            Stop(true);
        }

        internal static TraceEventSession Find(string sessionName)
        {
            return s_Sessions.TryGetValue(sessionName, out var session) ? session : null;
        }

        /// <summary>
        /// True for an event of an enabled provider that its options do not filter out.
        /// </summary>
        internal bool Passes(TraceEvent traceEvent)
        {
            if (!m_Providers.TryGetValue(traceEvent.ProviderGuid, out var options))
            {
                return false;
            }
            var id = (int)traceEvent.ID;
            return (options.EventIDsToDisable == null || !options.EventIDsToDisable.Contains(id)) &&
                   (options.EventIDsToEnable == null || options.EventIDsToEnable.Count == 0 || options.EventIDsToEnable.Contains(id));
        }

        private void Record()
        {
            foreach (var traceEvent in ReplayFeed.Read(m_EventsFile, () => !m_Stopped).Where(Passes))
            {
                lock (m_WriteLock)
                {
                    if (m_Writer == null || (MultiFileMB > 0 && m_Writer.BaseStream.Length >= MultiFileMB * 1024L * 1024L))
                    {
                        m_Writer?.Dispose();
                        m_Writer = new StreamWriter(NextFilePath(), false);
                    }
                    m_Writer.WriteLine(traceEvent.ToJsonLine());
                }
            }
        }

        private string NextFilePath()
        {
            if (MultiFileMB <= 0)
            {
                return FileName;
            }
            m_FileNumber++;
            return Path.Combine(Path.GetDirectoryName(FileName) ?? string.Empty,
                $"{Path.GetFileNameWithoutExtension(FileName)}_{m_FileNumber}{Path.GetExtension(FileName)}");
        }
    }
}
