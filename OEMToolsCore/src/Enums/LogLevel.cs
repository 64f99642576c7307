/*
 * Severity levels, lowest first; DeviceHandler casts wrapper integers onto this order.
 */
namespace OEMToolsCore.Enums
{
    public enum LogLevel
    {
        Trace,
        Debug,
        Information,
        Warning,
        Error,
        Fatal
    }
}
