using System.Diagnostics.Tracing;

namespace PRINEREL.HciService.Net.Service
{
    /// <summary>
    /// Writes each filtered HCI line to ETW.
    /// </summary>
    public interface IHciEtwLogger
    {
        void LogStringMessage(string message);
    }

    /// <summary>
    /// The ETW provider that HciDataHost writes its JSON lines to.
    /// </summary>
    public class HciEtwLogger : IHciEtwLogger
    {
        public void LogStringMessage(string message) => HciEventSource.Log.StringMessage(message);

        [EventSource(Name = "PRINEREL-HciService")]
        private sealed class HciEventSource : EventSource
        {
            internal static readonly HciEventSource Log = new HciEventSource();

            [Event(1, Level = EventLevel.Informational)]
            internal void StringMessage(string message) => WriteEvent(1, message);
        }
    }
}
