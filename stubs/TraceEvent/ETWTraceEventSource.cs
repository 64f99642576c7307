// Stand-in for the TraceEvent package's event source (ETW cannot run here). A file source replays the
// JSON-lines file given as the .etl path (see TraceEvent.cs). A real-time source replays the events file of
// its session (see ReplayFeed.ForSession) from the start, then follows lines appended to it until
// StopProcessing, Dispose or the session's Stop; it passes only the providers enabled on that session, or
// added to this source through a custom manifest.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Microsoft.Diagnostics.Tracing.Parsers;
using Microsoft.Diagnostics.Tracing.Session;

namespace Microsoft.Diagnostics.Tracing
{
    public sealed class ETWTraceEventSource : IDisposable
    {
        private readonly string m_Name;
        private readonly string m_EventsFile;
        private readonly bool m_IsSession;
        private readonly List<DynamicTraceEventParser> m_Parsers = new List<DynamicTraceEventParser>();
        private readonly Dictionary<Guid, ProviderManifest> m_Manifests = new Dictionary<Guid, ProviderManifest>();
        private volatile bool m_Stopped;

        public ETWTraceEventSource(string fileName) : this(fileName, TraceEventSourceType.FileOnly)
        {
        }

        public ETWTraceEventSource(string fileOrSessionName, TraceEventSourceType type)
        {
            m_Name = fileOrSessionName;
            m_IsSession = type == TraceEventSourceType.Session;
            m_EventsFile = m_IsSession ? ReplayFeed.ForSession(fileOrSessionName) : fileOrSessionName;
            if (!File.Exists(m_EventsFile))
            {
                throw new FileNotFoundException("Events file not found.", m_EventsFile);
            }
            Dynamic = new DynamicTraceEventParser(this);
        }

        public event Action<TraceEvent> AllEvents;

        public event Action<TraceEvent> UnhandledEvents;

        public DynamicTraceEventParser Dynamic { get; }

        /// <summary>
        /// A replayed file loses no events.
        /// </summary>
        public int EventsLost => 0;

        /// <summary>
        /// Delivers the events and returns when a file ends (true), when StopProcessing or Dispose is called
        /// (false), or when the live session is stopped (true).
        /// </summary>
        public bool Process()
        {
            var session = m_IsSession ? TraceEventSession.Find(m_Name) : null;
            if (m_IsSession && session == null)
            {
                throw new InvalidOperationException($"No session named '{m_Name}' is running.");
            }
            foreach (var traceEvent in ReplayFeed.Read(m_EventsFile, m_IsSession ? () => !m_Stopped && session.IsActive : (Func<bool>)null))
            {
                if (m_Stopped)
                {
                    return false;
                }
                if (session == null || session.Passes(traceEvent) || m_Manifests.ContainsKey(traceEvent.ProviderGuid))
                {
                    Dispatch(traceEvent);
                }
            }
            return !m_Stopped;
        }

        public void StopProcessing()
        {
            m_Stopped = true;
        }

        public void Dispose()
        {
            m_Stopped = true;
        }

        internal void AddParser(DynamicTraceEventParser parser)
        {
            lock (m_Parsers) m_Parsers.Add(parser);
        }

        internal void AddManifest(ProviderManifest manifest)
        {
            lock (m_Parsers) m_Manifests[manifest.Guid] = manifest;
        }

        /// <summary>
        /// Every event goes to AllEvents. An event that carries a name, or whose provider has a manifest here
        /// (which names it by its id), goes to every dynamic parser; any other goes to UnhandledEvents.
        /// </summary>
        private void Dispatch(TraceEvent traceEvent)
        {
            DynamicTraceEventParser[] parsers;
            lock (m_Parsers)
            {
                if (m_Manifests.TryGetValue(traceEvent.ProviderGuid, out var manifest) && traceEvent.EventName == null)
                {
                    traceEvent.EventName = manifest.GetEventName((int)traceEvent.ID);
                }
                parsers = m_Parsers.ToArray();
            }

            AllEvents?.Invoke(traceEvent);
            if (traceEvent.EventName == null && !m_Manifests.ContainsKey(traceEvent.ProviderGuid))
            {
                UnhandledEvents?.Invoke(traceEvent);
                return;
            }
            foreach (var parser in parsers)
            {
                parser.Raise(traceEvent);
            }
        }
    }

    /// <summary>
    /// Reads the JSON-lines events files of the stand-in.
    /// </summary>
    internal static class ReplayFeed
    {
        /// <summary>
        /// Setting that names the events file of live sessions whose name is not itself a file path.
        /// </summary>
        internal const string SessionFileSetting = "TRACEEVENT_SESSION_FILE";

        /// <summary>
        /// The events file of a live session: the session's name when that is an existing file, else the file
        /// that the TRACEEVENT_SESSION_FILE environment variable names.
        /// </summary>
        internal static string ForSession(string sessionName)
        {
            if (File.Exists(sessionName))
            {
                return sessionName;
            }
            var setting = Environment.GetEnvironmentVariable(SessionFileSetting);
            if (string.IsNullOrEmpty(setting))
            {
                throw new FileNotFoundException($"No events file for session '{sessionName}': name the session after the file or set {SessionFileSetting}.");
            }
            return setting;
        }

        /// <summary>
        /// Yields the file's events line by line. Without follow, the file's end ends it, a last line without a
        /// newline included. With follow, it waits there for more lines while follow returns true.
        /// </summary>
        internal static IEnumerable<TraceEvent> Read(string path, Func<bool> follow)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream))
            {
                var line = new StringBuilder();
                while (true)
                {
                    var character = reader.Read();
                    if (character < 0 && follow != null)
                    {
                        if (!follow())
                        {
                            yield break;
                        }
                        Thread.Sleep(20);
                    }
                    else if (character == '\n' || character < 0)
                    {
                        var text = line.ToString().Trim();
                        line.Clear();
                        if (text.Length > 0)
                        {
                            yield return TraceEvent.FromJsonLine(text);
                        }
                        if (character < 0)
                        {
                            yield break;
                        }
                    }
                    else
                    {
                        line.Append((char)character);
                    }
                }
            }
        }
    }
}
