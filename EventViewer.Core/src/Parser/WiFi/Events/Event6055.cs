/*
 * Formats event 6055 by splitting a packed 32-bit word into a TFD index, a TFD queue and a
 * sequence control field, and printing a second 32-bit latency word in decimal.
 */
using System.Collections.Generic;
using EventViewer.Core.Imp.Attributes;
using EventViewer.Core.Imp.EventLog;
using EventViewer.Core.Imp.Logger;

namespace EventViewer.Core.Imp.Parser.WiFi.Events
{
    [EventType(6055)]
    internal sealed class Event6055 : EventsBase
    {
        public Event6055(IEnumerable<ILogger> loggers)
            : base(loggers)
        {
        }

        public override void Step(LogEntry entry)
        {
            // Bytes 40–43 and 44–47 are assembled little-endian into signed ints. A top byte of
            // 0x80 or more makes the latency print as a negative number.
            var payload = ((entry.Data[43] << 24) | (entry.Data[42] << 16) | (entry.Data[41] << 8) | entry.Data[40]);
            var latency = ((entry.Data[47] << 24) | (entry.Data[46] << 16) | (entry.Data[45] << 8) | entry.Data[44]);

            var tfdIndex = payload & 0xFF;
            var tfdQ = (payload & 0xFF00) >> 8;
            // For example, payload 0x12345678 gives tfdIndex 0x78, tfdQ 0x56 and seqCtl 0x123 from
            // bits 20–31. Bits 16–19 are not printed.
            var seqCtl = (payload >> 20) & 0xFFF;


            Write($"{entry.Time,25:G} , {entry.Name} , {6055}");
            WriteLine($" , 0x{tfdIndex:X} , 0x{tfdQ:X} , 0x{seqCtl:X}, {latency}");

            TableLogger?.WriteLine(entry, "<-- Unique Tag");
        }

        public override void Title()
        {
            WriteLine("Time , Source , Id (6055) , tfdIndex , tfdQ , seqCtl, latency");
        }
    }
}
