/*
 * Contract for analyzer configuration: it holds a Configuration, initializes it from an argument
 * array and a session name, registers analyzer flows by event name and prints the result.
 */
using TraceEventClientIfc;
using System.Collections.Concurrent;
using TrinityContext;

namespace BTAnalyzer
{
    public interface IBTAnalyzerConfig
    {
        Configuration Config { get; set; }

        void AddToAnalyzerEventsDictionary(string eventName, AnalyzerFlowInfo analyzerFlowInfo);
        void InitConfig(string[] args, string sessionName);
        void PrintConfig();
    }
}
