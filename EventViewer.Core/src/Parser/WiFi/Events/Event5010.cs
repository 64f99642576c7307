/*
 * Formats event 5010 as a table row whose info column joins bytes 45 and 44 high-then-low as four
 * hex digits. For example, 0x01 and 0xA0 print 0x01A0.
 */
using System.Collections.Generic;
using EventViewer.Core.Imp.Attributes;
using EventViewer.Core.Imp.EventLog;
using EventViewer.Core.Imp.Logger;

namespace EventViewer.Core.Imp.Parser.WiFi.Events
{
    [EventType(5010)]
    internal sealed class Event5010 : EventsBase
    {
        public Event5010(IEnumerable<ILogger> loggers)
            : base(loggers)
        {
        }

        public override void Step(LogEntry entry)
        {
            Write($"{entry.Time,25:G} , {entry.Name} , {5010}");
            WriteLine($" , 0x{(entry.Data[45]):X2}{(entry.Data[44]):X2}");

            TableLogger?.WriteLine(entry, "<-- Unique Tag");
        }

        public override void Title()
        {
            WriteLine("Time , Source , Id (5010) , Info");
        }
    }
}
