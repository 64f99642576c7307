/*
 * Formats event 5001 as one table row: the time right-aligned in 25 characters using the general
 * date/time pattern, then the source name, the id and a fixed label, followed by the entry's tag
 * row. No payload bytes are read.
 */
using System.Collections.Generic;
using EventViewer.Core.Imp.Attributes;
using EventViewer.Core.Imp.EventLog;
using EventViewer.Core.Imp.Logger;

namespace EventViewer.Core.Imp.Parser.WiFi.Events
{
    [EventType(5001)]
    internal sealed class Event5001 : EventsBase
    {
        public Event5001(IEnumerable<ILogger> loggers)
            : base(loggers)
        {
        }

        public override void Step(LogEntry entry)
        {
            Write($"{entry.Time,25:G} , {entry.Name} , {5001}");
            WriteLine($" , {"UcodeLoadFailureOutOfResource"} ,");

            // The tag row goes after the text line, so the two stay paired in the output.
            TableLogger?.WriteLine(entry, "<-- Unique Tag");
        }

        public override void Title()
        {
            WriteLine("Time , Source , Id (5001) , NdisOutOfResource");
        }
    }
}
