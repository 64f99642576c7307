/*
 * Formats event 6086 as a table row naming the scan client from payload byte 40, cast to
 * ScanClientId. A byte with no matching enum member prints as its decimal number.
 */
using System.Collections.Generic;
using EventViewer.Core.Imp.Attributes;
using EventViewer.Core.Imp.Parser.WiFi.Defs;
using EventViewer.Core.Imp.EventLog;
using EventViewer.Core.Imp.Logger;

namespace EventViewer.Core.Imp.Parser.WiFi.Events
{
    [EventType(6086)]
    internal sealed class Event6086 : EventsBase
    {
        public Event6086(IEnumerable<ILogger> loggers)
            : base(loggers)
        {
        }

        public override void Step(LogEntry entry)
        {
            var clientId = (ScanClientId)entry.Data[40];

            Write($"{entry.Time,25:G} , {entry.Name} , {6086}");
            WriteLine($" , {clientId.ToString()}");

            TableLogger?.WriteLine(entry, "<-- Unique Tag");
        }

        public override void Title()
        {
            WriteLine("Time , Source , Id (6086) , Client ID");
        }
    }
}
