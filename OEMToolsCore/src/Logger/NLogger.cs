/*
 * Sets up process-wide NLog output when constructed and forwards the program's own log levels to
 * it. The constructor builds a file target that takes every level and records the caller location,
 * and a coloured console target for Info and above. It then installs that configuration globally
 * and fetches the logger. Each named helper goes through Log(LogLevel, string), which maps the
 * level and writes with NLogger as the wrapper type.
 */
using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;
using OEMToolsCore.Enums;
using LogLevel = OEMToolsCore.Enums.LogLevel;

namespace OEMToolsCore.Logger;

public class NLogger : ILogger
{
    #region Private Fields

    private readonly NLog.Logger mLog;
    private const string LOGS_FOLDER_NAME = "Logs";

    #endregion

    #region Constructors

    public NLogger(string appName = "")
    {
        var processName = AppDomain.CurrentDomain.FriendlyName;
        // A blank name falls back to the process's friendly name, and either way a trailing
        // underscore joins it to "Log_", so "Tool" gives "Tool_Log_….log".
        appName = string.IsNullOrEmpty(appName) ? processName + "_" : appName + "_";
        // The path is relative, so the folder lands under the current working directory; hh is the
        // 12-hour hour, so a run at 14:05 ends in "-02-05".
        var logsFileName = Path.Join(LOGS_FOLDER_NAME, $"{appName}Log_{DateTime.Now:dd-MM-yyyy-hh-mm}.log");

        Directory.CreateDirectory(LOGS_FOLDER_NAME);

        var fileTarget = CreateFileTarget(logsFileName);
        var config = CreateLoggingConfiguration(fileTarget);

        ConfigureConsoleTarget(config);

        // Assigning LogManager.Configuration replaces the global NLog setup, so constructing a
        // second NLogger swaps out the first one's targets and rules.
        LogManager.Configuration = config; // Apply configuration
        mLog = NLog.LogManager.GetCurrentClassLogger();
    }

    #endregion

    #region Private Methods

    private LoggingConfiguration CreateLoggingConfiguration(FileTarget fileTarget)
    {
        var config = new LoggingConfiguration();

        config.AddRule(NLog.LogLevel.Trace, NLog.LogLevel.Fatal,
            fileTarget); // Write all levels of logs to the file

        return config;
    }

    private FileTarget CreateFileTarget(string logFilePath)
    {
        var fileTarget = new FileTarget
        {
            FileName = logFilePath // Path to your log file
        };

        // The callsite fields show where each entry came from, which relies on the wrapper type
        // passed in Log.
        fileTarget.Layout = new SimpleLayout("${longdate} | ${level:uppercase=true} | ${callsite}:${callsite-linenumber} | ${message}");

        return fileTarget;
    }

    private void ConfigureConsoleTarget(LoggingConfiguration config)
    {
        var consoleTarget = new ColoredConsoleTarget
        {
            Layout = "${message}" // Use the formatted message with color
        };

        config.AddTarget("console", consoleTarget);

        // Error and Fatal rows print red; other levels keep the console's default colour.
        var errorHighlighting = new ConsoleRowHighlightingRule
        {
            Condition = "level >= LogLevel.Error",
            ForegroundColor = ConsoleOutputColor.Red
        };

        consoleTarget.RowHighlightingRules.Add(errorHighlighting);

        // Set logging rules: Console should only show info and above.
        // This means Info, Warn, Error, Fatal.Trace and Debug will be filtered out
        var rule = new LoggingRule("*", NLog.LogLevel.Info, consoleTarget);
        config.LoggingRules.Add(rule);
    }

    #endregion

    #region Implementation of the ILogger

    public void Log(LogLevel logLevel, string message)
    {
        // Info is the fallback for any LogLevel value that the switch does not list.
        var nlogLevel = NLog.LogLevel.Info;

        switch (logLevel)
        {
            case LogLevel.Trace:
                nlogLevel = NLog.LogLevel.Trace;

                break;

            case LogLevel.Debug:
                nlogLevel = NLog.LogLevel.Debug;

                break;

            case LogLevel.Information:
                nlogLevel = NLog.LogLevel.Info;

                break;

            case LogLevel.Warning:
                nlogLevel = NLog.LogLevel.Warn;

                break;

            case LogLevel.Error:
                nlogLevel = NLog.LogLevel.Error;

                break;

            case LogLevel.Fatal:
                nlogLevel = NLog.LogLevel.Fatal;

                break;
        }

        var logEvent = new LogEventInfo(nlogLevel, mLog.Name, message);

        // Passing typeof(NLogger) as the wrapper type makes NLog skip this class's frames, so the
        // callsite is the code that called Info, Error and the rest, not this method.
        mLog.Log(typeof(NLogger), logEvent);
    }

    public void Trace(string message)
    {
        Log(LogLevel.Trace, message);
    }

    public void Debug(string message)
    {
        Log(LogLevel.Debug, message);
    }

    public void Info(string message)
    {
        Log(LogLevel.Information, message);
    }

    public void Warn(string message)
    {
        Log(LogLevel.Warning, message);
    }

    public void Error(string message)
    {
        Log(LogLevel.Error, message);
    }

    public void Fatal(string message)
    {
        Log(LogLevel.Fatal, message);
    }

    public void Log(Exception exception)
    {
        // Exceptions always log at Error, with message and stack trace in one entry; an exception
        // that was never thrown has a null StackTrace, which prints as nothing.
        var logEvent = new LogEventInfo(NLog.LogLevel.Error, mLog.Name, $"{exception.Message} {Environment.NewLine} Stack Trace: {exception.StackTrace}");

        mLog.Log(typeof(NLogger), logEvent);
    }

    #endregion
}
