namespace Logger.Core.Log
{
    internal static class LogExtensions
    {
        /// <summary>
        /// Hands the message to every registered listener as an error.
        /// </summary>
        internal static void LogError(this string message)
        {
            InternalLog.LogError(message);
        }
    }
}
