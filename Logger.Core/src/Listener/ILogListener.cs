/*
 * Callback contract that receives each internal log message, with one method per level.
 */
namespace Logger.Core.Log.Listener
{
    public interface ILogListener
    {
        void OnDebugLog(string message);

        void OnTraceLog(string message);
        
        void OnErrorLog(string message);
    }
}
