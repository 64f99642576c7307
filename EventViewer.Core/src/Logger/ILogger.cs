/*
 * Output contract: a header plus formatted writes, with or without a newline.
 */
namespace EventViewer.Core.Imp.Logger
{
    interface ILogger
    {
        void WriteHeader();

        void Write(string format, params object[] args);

        void WriteLine(string format, params object[] args);
    }
}
