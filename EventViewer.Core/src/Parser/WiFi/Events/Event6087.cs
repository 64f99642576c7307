/*
 * Formats event 6087 as a table row with the scan client from byte 40, a forced flag from byte 41
 * and a submitted count from byte 42.
 */
using System.Collections.Generic;
using EventViewer.Core.Imp.Attributes;
using EventViewer.Core.Imp.EventLog;
using EventViewer.Core.Imp.Logger;
using EventViewer.Core.Imp.Parser.WiFi.Defs;

namespace EventViewer.Core.Imp.Parser.WiFi.Events
{
    [EventType(6087)]
    internal sealed class Event6087 : EventsBase
    {
        public Event6087(IEnumerable<ILogger> loggers)
            : base(loggers)
        {
        }

        public override void Step(LogEntry entry)
        {
            // Only the values 0 and 1 have names in Forced. Any other byte prints as its decimal
            // number.
            var forced = (Forced)entry.Data[41];
            var clientId = (ScanClientId)entry.Data[40];
            var numOfsubmitted = entry.Data[42];

            Write($"{entry.Time,25:G} , {entry.Name} , {6087}");
            WriteLine($" , {clientId.ToString()}, {forced.ToString()}, {numOfsubmitted}");

            TableLogger?.WriteLine(entry, "<-- Unique Tag");
        }

        public override void Title()
        {
            WriteLine("Time , Source , Id (6087) , Client ID, Forced, NumOfSubmitted");
        }

        private enum Forced
        {
            NonForced = 0,
            FORCED = 1
        }
    }
}
