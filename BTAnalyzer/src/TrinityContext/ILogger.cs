namespace TrinityContext
{
    /// <summary>
    /// Members take the numeric values 0, 1 and 2 in the order they are declared.
    /// </summary>
    public enum LogLevel { LOGLEVEL_ALL, LOGLEVEL_INFO, LOGLEVEL_DEBUG };

    public interface ILogger
    {
        /// <summary>
        /// Log levle info is more critical
        /// </summary>
        void Info(string message, int callStackDepth = 0);

        /// <summary>
        /// Log levle debug is less critical
        /// </summary>
        void Debug(string message, int callStackDepth = 0);

        /// <summary>
        /// Log an error
        /// </summary>
        void Error(System.Exception exception);

        /// <summary>
        /// Log an error
        /// </summary>
        void Error(string message, int callStackDepth = 0);
    }
}
