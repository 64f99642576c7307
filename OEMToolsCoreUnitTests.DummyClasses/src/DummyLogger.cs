/*
 * An ILogger that writes each entry to standard output as "level: message". The helper methods
 * each fix one level, and Log(Exception) prints only the exception text.
 */
using System;
using OEMToolsCore.Logger;
using OEMToolsCore.Enums;

namespace OEMToolsCoreUnitTests.DummyClasses
{
    public class DummyLogger : ILogger
    {
        public void Log(LogLevel logLevel, string message)
        {
            Console.WriteLine($"{logLevel}: {message}");
        }

        public void Log(Exception exception)
        {
            // Only Message is written; the stack trace and inner exceptions are dropped.
            Console.WriteLine(exception.Message);
        }

        public void Trace(string message)
        {
            Console.WriteLine($"{LogLevel.Trace}: {message}");
        }

        public void Debug(string message)
        {
            Console.WriteLine($"{LogLevel.Debug}: {message}");
        }

        public void Info(string message)
        {
            // Info prints the enum name Information, and Warn prints Warning, not the method
            // names.
            Console.WriteLine($"{LogLevel.Information}: {message}");
        }

        public void Warn(string message)
        {
            Console.WriteLine($"{LogLevel.Warning}: {message}");
        }

        public void Error(string message)
        {
            Console.WriteLine($"{LogLevel.Error}: {message}");
        }

        public void Fatal(string message)
        {
            Console.WriteLine($"{LogLevel.Fatal}: {message}");
        }
    }
}
