// Stand-in for the Windows event-log reader (System.Diagnostics.Eventing.Reader of the
// System.Diagnostics.EventLog package, which only throws off Windows), with only the members that
// 010 (EventViewer.Core) calls. It reads no .evtx format: the "log file" is a JSON-lines file the
// tester writes, one record a line:
//   {"ProviderName":"NETwNB64","Id":5001,"TimeCreated":"2024-01-02T03:04:05","Data":"<hex bytes>"}
// Data becomes the record's one byte[] property; a record without Data has no properties.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace System.Diagnostics.Eventing.Reader
{
    public enum PathType
    {
        LogName = 1,
        FilePath = 2
    }

    public sealed class EventProperty
    {
        internal EventProperty(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }

    public sealed class EventRecord : IDisposable
    {
        public string ProviderName { get; internal set; }

        public int Id { get; internal set; }

        public DateTime? TimeCreated { get; internal set; }

        public IList<EventProperty> Properties { get; internal set; }

        public void Dispose()
        {
        }
    }

    public sealed class EventLogReader : IDisposable
    {
        private readonly StreamReader m_Reader;

        public EventLogReader(string path, PathType pathType)
        {
            if (pathType != PathType.FilePath)
            {
                throw new NotSupportedException("Only log files can be read here.");
            }

            m_Reader = new StreamReader(path);
        }

        /// <summary>
        /// The next record of the file, or null at its end; blank lines are skipped.
        /// </summary>
        public EventRecord ReadEvent()
        {
            string line;
            while ((line = m_Reader.ReadLine()) != null && line.Trim().Length == 0)
            {
            }

            if (line == null)
            {
                return null;
            }

            using (var document = JsonDocument.Parse(line))
            {
                var root = document.RootElement;
                var properties = new List<EventProperty>();
                if (root.TryGetProperty("Data", out var data))
                {
                    properties.Add(new EventProperty(Convert.FromHexString(data.GetString())));
                }

                return new EventRecord
                {
                    ProviderName = root.GetProperty("ProviderName").GetString(),
                    Id = root.GetProperty("Id").GetInt32(),
                    TimeCreated = root.TryGetProperty("TimeCreated", out var time) ? time.GetDateTime() : (DateTime?)null,
                    Properties = properties
                };
            }
        }

        public void Dispose()
        {
            m_Reader.Dispose();
        }
    }
}
