/*
 * Per-event handler: Step takes one entry at a time, and Title emits a header.
 */
using EventViewer.Core.Imp.EventLog;

namespace EventViewer.Core.Imp.Events
{
    interface IEvent
    {
        void Step(LogEntry entry);

        void Title();
    }
}
