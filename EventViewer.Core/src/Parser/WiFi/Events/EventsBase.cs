/*
 * Base class for event handlers: it resolves one table logger from the supplied loggers and sends
 * all text output to it, so subclasses only implement Title and Step.
 */
using System.Collections.Generic;
using System.Linq;
using EventViewer.Core.Imp.EventLog;
using EventViewer.Core.Imp.Events;
using EventViewer.Core.Imp.Logger;
using EventViewer.Core.Imp.Logger.Table;

namespace EventViewer.Core.Imp.Parser.WiFi.Events
{
    internal abstract class EventsBase : IEvent
    {
        protected readonly ITableLogger TableLogger;

        protected EventsBase(IEnumerable<ILogger> loggers)
        {
            // This picks the first logger that implements ITableLogger. If there is none,
            // TableLogger stays null and both Write and WriteLine do nothing.
            TableLogger = loggers.FirstOrDefault(logger => logger is ITableLogger) as ITableLogger;
        }

        public abstract void Step(LogEntry entry);

        public abstract void Title();

        protected void Write(string format, params object[] args)
        {
            TableLogger?.Write(format, args);
        }

        protected void WriteLine(string format, params object[] args)
        {
            TableLogger?.WriteLine(format, args);
        }
    }
}
