/*
 * Formats event 5050 as a table row showing payload byte 44 as a plain decimal count from 0 to
 * 255, followed by the entry's tag row.
 */
using System.Collections.Generic;
using EventViewer.Core.Imp.Attributes;
using EventViewer.Core.Imp.EventLog;
using EventViewer.Core.Imp.Logger;

namespace EventViewer.Core.Imp.Parser.WiFi.Events
{
    [EventType(5050)]
    internal sealed class Event5050 : EventsBase
    {
        public Event5050(IEnumerable<ILogger> loggers)
            : base(loggers)
        {
        }

        public override void Step(LogEntry entry)
        {
            Write($"{entry.Time,25:G} , {entry.Name} , {5050}");
            WriteLine($" , {entry.Data[44]} ,");

            TableLogger?.WriteLine(entry, "<-- Unique Tag");
        }

        public override void Title()
        {
            WriteLine("Time , Source , Id (5050) , NumOfAllocatedPackets");
        }
    }
}
