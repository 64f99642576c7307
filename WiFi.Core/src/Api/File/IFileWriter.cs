/*
 * Writes text messages and flushes them to the underlying target.
 */
namespace WiFi.Core.Api.File
{
    public interface IFileWriter
    {
        void Flush();
        void Write(string message);
    }
}
