/*
 * Logging contract used by the device handler: a Log by level, an exception overload and one
 * shortcut for each level.
 */
using System;
using OEMToolsCore.Enums;

namespace OEMToolsCore.Logger
{
    public interface ILogger
    {
        void Log(LogLevel logLevel, string message);
        void Log(Exception exception);
        void Trace(string message);
        void Debug(string message);
        void Info(string message);
        void Warn(string message);
        void Error(string message);
        void Fatal(string message);
    }
}
