/*
 * Formats event 9001 as a table row with two 16-bit times and three single-byte values printed as
 * raw numbers.
 */
using System.Collections.Generic;
using EventViewer.Core.Imp.Attributes;
using EventViewer.Core.Imp.EventLog;
using EventViewer.Core.Imp.Logger;

namespace EventViewer.Core.Imp.Parser.WiFi.Events
{
    [EventType(9001)]
    internal sealed class Event9001 : EventsBase
    {
        public Event9001(IEnumerable<ILogger> loggers)
            : base(loggers)
        {
        }

        public override void Step(LogEntry entry)
        {
            // Both times are 16-bit little-endian values, from bytes 40/41 and 42/43. For example,
            // bytes 0xE8 and 0x03 give 1000.
            var outOfChnlTime = ((entry.Data[41] << 8) | (entry.Data[40]));
            var suspendTime = (((entry.Data[43] << 8) | (entry.Data[42])));
            // Bytes 44, 45 and 46 are printed as plain decimal values from 0 to 255.
            var isFregAllowed = entry.Data[44];
            var isScanFregAllowed = entry.Data[45];
            var fregTime = entry.Data[46];
            
            Write($"{entry.Time,25:G} , {entry.Name} , {9001}");
            WriteLine($" , {(outOfChnlTime)} , {(suspendTime)} , {isFregAllowed.ToString()}, {isScanFregAllowed.ToString()}, {fregTime}");

            TableLogger?.WriteLine(entry, "<-- Unique Tag");
        }

        public override void Title()
        {
            WriteLine("Time , Source , Id (9001), OutOfChnlTime , SuspendTime , IsFregAllow , IsScanFreg, FregTime");
        }

        private enum ScanFreq
        {
            ScanNotFreg = 0,
            ScanFreg = 1
        }

        private enum Freq
        {
            FregNotAllowed = 0,
            FregAllowed = 1
        }
    }
}
