/*
 * Three-level logging contract that takes debug, info and error messages as plain strings.
 */
namespace Wtf.Net.Imp.Native.Logger.Native
{
    internal interface INativeLogger
    {
        void Debug(string message);

        void Info(string message);

        void Error(string message);
    }
}
