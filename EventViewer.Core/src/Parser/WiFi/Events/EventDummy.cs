/*
 * Fallback handler: prints only the time, the source and the low 16 bits of the id for any entry
 * with no specific handler, with no title and no tag row.
 */
using System.Collections.Generic;
using EventViewer.Core.Imp.Attributes;
using EventViewer.Core.Imp.EventLog;
using EventViewer.Core.Imp.Logger;

namespace EventViewer.Core.Imp.Parser.WiFi.Events
{
    [EventType(DummyEventId)]
    internal sealed class EventDummy : EventsBase
    {
        /// <summary>
        /// EventParser looks up this key for every entry that is unsupported or comes from a
        /// non-matching provider, so it must stay unique among handler ids.
        /// </summary>
        internal const long DummyEventId = 1;

        public EventDummy(IEnumerable<ILogger> loggers)
            : base(loggers)
        {
        }

        public override void Step(LogEntry entry)
        {
            WriteLine($"{entry.Time,25:G} , {entry.Name} , {(entry.Id & 0xFFFF)}");
        }

        public override void Title()
        {
        }
    }
}
