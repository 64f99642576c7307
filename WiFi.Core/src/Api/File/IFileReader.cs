/*
 * Reads all remaining text from a source as one string.
 */
namespace WiFi.Core.Api.File
{
    public interface IFileReader
    {
        string ReadToEnd();
    }
}
