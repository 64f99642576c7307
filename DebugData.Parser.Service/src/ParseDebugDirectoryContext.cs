/*
 * Carries a debug data folder path and an IsWifiOnly flag, defaulting to empty and false.
 */
namespace DebugData.Parser.Service
{
    internal class ParseDebugDirectoryContext
    {
        public string DebugDataFolder { get; set; } = string.Empty;
        public bool IsWifiOnly { get; set; } = false;
    }
}
