/*
 * Pairs consecutive 9000 events into one row of four 32-bit timings plus a derived latency. The
 * first entry of a pair stores its two little-endian unsigned words and prints no text. The second
 * entry adds its own two words, writes the row and resets. The pairing state lives in the handler
 * instance, so each row depends on the order in which Step sees all 9000 entries in the run.
 */
using System.Collections.Generic;
using EventViewer.Core.Imp.Attributes;
using EventViewer.Core.Imp.EventLog;
using EventViewer.Core.Imp.Logger;

namespace EventViewer.Core.Imp.Parser.WiFi.Events
{
    [EventType(9000)]
    internal sealed class Event9000 : EventsBase
    {
        /// <summary>
        /// A value of 0 means the handler is waiting for the first entry of a pair. A value of 1
        /// means the first half is stored. Any non-zero value takes the second branch.
        /// </summary>
        private int m_State;
        private uint m_TimeOstoDriver;
        private uint m_TimeDrivertoUcode;
        private uint m_TimeUcodetoDriver;
        private uint m_TimeDrivertoOs;

        public Event9000(IEnumerable<ILogger> loggers)
            : base(loggers)
        {
        }

        public override void Step(LogEntry entry)
        {
            if (m_State == 0)
            {
                m_TimeOstoDriver = (((uint)entry.Data[43] << 24)
                                    | ((uint)entry.Data[42] << 16)
                                    | ((uint)entry.Data[41] << 8)
                                    | entry.Data[40]);

                m_TimeDrivertoUcode = (((uint)entry.Data[47] << 24)
                                       | ((uint)entry.Data[46] << 16)
                                       | ((uint)entry.Data[45] << 8)
                                       | entry.Data[44]);
                m_State = 1;
            }
            else
            {
                m_TimeUcodetoDriver = (((uint)entry.Data[43] << 24)
                                       | ((uint)entry.Data[42] << 16)
                                       | ((uint)entry.Data[41] << 8)
                                       | entry.Data[40]);

                m_TimeDrivertoOs = (((uint)entry.Data[47] << 24)
                                    | ((uint)entry.Data[46] << 16)
                                    | ((uint)entry.Data[45] << 8)
                                    | entry.Data[44]);

                Write($"{entry.Time,25:G} , {entry.Name} , {9000}");
                // Latency is computed by uint subtraction of timeDrivertoUcode from
                // timeUcodetoDriver. For example, 1000 minus 400 prints 600, but a smaller first
                // value wraps modulo 2^32 instead of going negative.
                WriteLine($" , {m_TimeOstoDriver} , {m_TimeDrivertoUcode} , {m_TimeUcodetoDriver} , {m_TimeDrivertoOs} , {m_TimeUcodetoDriver - m_TimeDrivertoUcode}");

                m_State = 0;
            }

            // Every entry gets its own tag row, so the first entry's tag row appears before the
            // pair's text line.
            TableLogger?.WriteLine(entry, "<-- Unique Tag");
        }

        public override void Title()
        {
            WriteLine("Time , Source , Id (9000) , timeOstoDriver , timeDrivertoUcode , timeUcodetoDriver , timeDrivertoOs , latency");
        }
    }
}
