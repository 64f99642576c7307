/*
 * Adds tagged LogEntry table rows, valued from the entry itself, from a given number or from given
 * bytes.
 */
using EventViewer.Core.Imp.EventLog;

namespace EventViewer.Core.Imp.Logger.Table
{
    interface ITableLogger : ILogger
    {
        void WriteLine(LogEntry logEntry, string tag = "<-- Unique Tag");
        void WriteLine(LogEntry logEntry, uint rawData, string tag);
        void WriteLine(LogEntry logEntry, byte[] dataBytes, string tag);
    }
}
