/*
 * Formats event 6030 as a table row naming the scan client from payload byte 40, cast to
 * ScanClientId. A byte with no matching enum member prints as its decimal number.
 */
using System.Collections.Generic;
using EventViewer.Core.Imp.Attributes;
using EventViewer.Core.Imp.EventLog;
using EventViewer.Core.Imp.Logger;
using EventViewer.Core.Imp.Parser.WiFi.Defs;

namespace EventViewer.Core.Imp.Parser.WiFi.Events
{
    [EventType(6030)]
    internal sealed class Event6030 : EventsBase
    {
        public Event6030(IEnumerable<ILogger> loggers)
            : base(loggers)
        {
        }

        public override void Step(LogEntry entry)
        {
            var clientId = (ScanClientId)entry.Data[40];

            Write($"{entry.Time,25:G} , {entry.Name} , {6030}");
            WriteLine($" , {clientId.ToString()}");

            TableLogger?.WriteLine(entry, "<-- Unique Tag");
        }

        public override void Title()
        {
            WriteLine("Time , Source , Id (6030) , Client ID");
        }
    }
}
