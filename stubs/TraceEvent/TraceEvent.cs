// Stand-in for the TraceEvent package's event record (ETW cannot run here). One event is one JSON line:
// {"ProviderGuid":"...","ID":5,"Version":6,"TimeStamp":"2024-01-02T03:04:05Z","EventName":"Name",
//  "FormattedMessage":"...","Payloads":{"Name":value,...},"Data":"0A0B0C"}
// Only ProviderGuid is required. Data is the event's bytes in hex. A payload value is a string, a number
// (long, or double when it has a fraction), true/false, or an array of numbers (a byte[]).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace Microsoft.Diagnostics.Tracing
{
    public enum TraceEventID : ushort
    {
    }

    public enum TraceEventLevel
    {
        Always = 0,
        Critical = 1,
        Error = 2,
        Warning = 3,
        Informational = 4,
        Verbose = 5,
    }

    public enum TraceEventSourceType
    {
        MergeAll = 0,
        FileOnly = 1,
        Session = 2,
    }

    public class TraceEvent
    {
        private object[] m_PayloadValues = Array.Empty<object>();
        private byte[] m_Data = Array.Empty<byte>();

        public Guid ProviderGuid { get; internal set; }
        public TraceEventID ID { get; internal set; }
        public int Version { get; internal set; }
        public DateTime TimeStamp { get; internal set; }
        public string EventName { get; internal set; }
        public string FormattedMessage { get; internal set; }
        public string[] PayloadNames { get; private set; } = Array.Empty<string>();

        public object PayloadValue(int index) => m_PayloadValues[index];

        public object PayloadByName(string propertyName)
        {
            var index = Array.IndexOf(PayloadNames, propertyName);
            return index < 0 ? null : m_PayloadValues[index];
        }

        public byte[] EventData() => (byte[])m_Data.Clone();

        internal static TraceEvent FromJsonLine(string line)
        {
            using (var document = JsonDocument.Parse(line))
            {
                var root = document.RootElement;
                var traceEvent = new TraceEvent { ProviderGuid = Guid.Parse(root.GetProperty("ProviderGuid").GetString()) };
                if (root.TryGetProperty("ID", out var id)) traceEvent.ID = (TraceEventID)id.GetUInt16();
                if (root.TryGetProperty("Version", out var version)) traceEvent.Version = version.GetInt32();
                if (root.TryGetProperty("TimeStamp", out var time)) traceEvent.TimeStamp = time.GetDateTime();
                if (root.TryGetProperty("EventName", out var name)) traceEvent.EventName = name.GetString();
                if (root.TryGetProperty("FormattedMessage", out var message)) traceEvent.FormattedMessage = message.GetString();
                if (root.TryGetProperty("Data", out var data)) traceEvent.m_Data = Convert.FromHexString(data.GetString());
                if (root.TryGetProperty("Payloads", out var payloads))
                {
                    var properties = payloads.EnumerateObject().ToList();
                    traceEvent.PayloadNames = properties.Select(p => p.Name).ToArray();
                    traceEvent.m_PayloadValues = properties.Select(p => ToValue(p.Value)).ToArray();
                }
                return traceEvent;
            }
        }

        internal string ToJsonLine()
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = new Utf8JsonWriter(stream))
                {
                    writer.WriteStartObject();
                    writer.WriteString("ProviderGuid", ProviderGuid);
                    writer.WriteNumber("ID", (ushort)ID);
                    writer.WriteNumber("Version", Version);
                    writer.WriteString("TimeStamp", TimeStamp);
                    if (EventName != null) writer.WriteString("EventName", EventName);
                    if (FormattedMessage != null) writer.WriteString("FormattedMessage", FormattedMessage);
                    writer.WriteStartObject("Payloads");
                    for (var i = 0; i < PayloadNames.Length; i++)
                    {
                        writer.WritePropertyName(PayloadNames[i]);
                        WriteValue(writer, m_PayloadValues[i]);
                    }
                    writer.WriteEndObject();
                    writer.WriteString("Data", Convert.ToHexString(m_Data));
                    writer.WriteEndObject();
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        private static object ToValue(JsonElement value)
        {
            switch (value.ValueKind)
            {
                case JsonValueKind.String: return value.GetString();
                case JsonValueKind.Number: return value.TryGetInt64(out var integer) ? integer : (object)value.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                case JsonValueKind.Array: return value.EnumerateArray().Select(b => b.GetByte()).ToArray();
                default: return null;
            }
        }

        private static void WriteValue(Utf8JsonWriter writer, object value)
        {
            switch (value)
            {
                case null: writer.WriteNullValue(); break;
                case string text: writer.WriteStringValue(text); break;
                case bool flag: writer.WriteBooleanValue(flag); break;
                case long integer: writer.WriteNumberValue(integer); break;
                case double real: writer.WriteNumberValue(real); break;
                case byte[] bytes:
                    writer.WriteStartArray();
                    foreach (var b in bytes) writer.WriteNumberValue(b);
                    writer.WriteEndArray();
                    break;
                default: writer.WriteStringValue(value.ToString()); break;
            }
        }
    }
}
