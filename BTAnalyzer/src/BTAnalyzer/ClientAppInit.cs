/*
 * Declares the action kinds and the contract for the application's shared state (service context,
 * queue item, analyzer config, event parser), along with its logging hooks.
 */
using TrinityContext;

namespace BTAnalyzer
{
    public enum ActionType
    {
        NotAssigned,
        PRINERELTriggerBtDump
    }

    public interface IAppInit
    {
        IServiceContext m_ServiceContext { get; set; }
        AnalyzerQueueInfo analyzerQueueInfo { get; set; }
        BTAnalyzerConfig btAnalyzerConfig { get; set; }
        ParseEvent parseEvent { get; set; } // Event Parser

        void Log(string message);
        void SetRecursiveModeFile(string message);
    }
}
