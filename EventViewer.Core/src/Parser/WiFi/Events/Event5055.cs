/*
 * Formats event 5055 as a table row with a line number rebuilt from payload bytes 45 and 44, plus
 * a fixed file name column.
 */
using System;
using System.Collections.Generic;
using EventViewer.Core.Imp.Attributes;
using EventViewer.Core.Imp.EventLog;
using EventViewer.Core.Imp.Logger;

namespace EventViewer.Core.Imp.Parser.WiFi.Events
{
    [EventType(5055)]
    internal sealed class Event5055 : EventsBase
    {
        public Event5055(IEnumerable<ILogger> loggers)
            : base(loggers)
        {
        }

        public override void Step(LogEntry entry)
        {
            // Joining the two-digit hex strings of bytes 45 and 44 and parsing them in base 16
            // equals (Data[45] << 8) | Data[44]. For example, 0x01 and 0x2C give "012C", which is
            // 300.
            var lineNumber = Convert.ToInt32(entry.Data[45].ToString("X2") + entry.Data[44].ToString("X2"), 16);
            // The file name column is always this literal and is never read from the payload.
            const string fileName = "AlonSm.c";

            Write($"{entry.Time,25:G} , {entry.Name} , {5055}");
            WriteLine($" , {lineNumber} , {fileName}");

            TableLogger?.WriteLine(entry, "<-- Unique Tag");
        }

        public override void Title()
        {
            WriteLine("Time , Source , Id (5055) , Line number, File name");
        }
    }
}
