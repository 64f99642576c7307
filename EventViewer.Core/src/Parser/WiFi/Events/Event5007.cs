/*
 * Formats event 5007 in one of two ways, chosen by payload length. A 48-byte record prints a
 * 16-bit hex value and two single bytes. Any other length prints one 32-bit value taken from the
 * last four bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EventViewer.Core.Imp.Attributes;
using EventViewer.Core.Imp.EventLog;
using EventViewer.Core.Imp.Logger;

namespace EventViewer.Core.Imp.Parser.WiFi.Events
{
    [EventType(5007)]
    internal sealed class Event5007 : EventsBase
    {
        public Event5007(IEnumerable<ILogger> loggers)
            : base(loggers)
        {
        }

        public override void Step(LogEntry entry)
        {
            if (entry.Data.Length == 48)
            {
                // A zero in byte 47 suppresses both the text row and the tag row for this entry.
                if (entry.Data[47] != 0)
                {
                    Write($"{entry.Time,25:G} , {entry.Name} , {5007}");
                    WriteLine(
                        $" , 0x{(entry.Data[45]):X2}{(entry.Data[44]):X2} , 0x{(entry.Data[47]):X2}, 0x{(entry.Data[46]):X2}");

                    TableLogger?.WriteLine(entry, "<-- Unique Tag");
                }
            }
            else
            {
                const int cnt = 4;
                // This reads the final four bytes in machine byte order. For example, trailing
                // bytes 78 56 34 12 on a little-endian host print 0x12345678. This branch writes
                // no tag row.
                var cmd = BitConverter.ToUInt32(entry.Data.Skip(entry.Data.Length - cnt).ToArray(), 0);

                Write($"{entry.Time,25:G} , {entry.Name} , {5007}");
                WriteLine($" , 0x{cmd:X}");
            }
        }

        public override void Title()
        {
            WriteLine("Time , Source , Id (5007) , Cmd, tfdq, tfd index");
        }
    }
}
