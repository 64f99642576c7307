/*
 * Treats an entry as a file only when its full path, resolved against the current directory, ends
 * in no separator and has an extension.
 */
using System.IO;
using System.IO.Compression;

namespace Types.Extensions.Zip
{
    public static class ZipArchiveEntryExtension
    {
        public static bool IsFile(this ZipArchiveEntry zipArchiveEntry)
        {
            const string fileNameEnd = "\\";
            const string fileNameEnd2 = "/";

            var fileName = Path.GetFullPath(zipArchiveEntry.FullName);
            return !fileName.EndsWith(fileNameEnd) && !fileName.EndsWith(fileNameEnd2) && Path.HasExtension(fileName);
        }
    }
}
