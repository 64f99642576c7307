using System.IO;

namespace Etw.Core.Api.DataCollector.Generic.Configuration
{
    /// <summary>
    /// Provides information needed to configure etl file data collector.
    /// </summary>
    public class FileDataConfiguration : GenericDataConfiguration
    {
        /// <summary>
        /// Max file size in mega bytes, If the file size
        /// exceeds the max file size, new file will be created.
        /// </summary>
        public int FileMaxSizeMegaBytes { get; set; }

        /// <summary>
        /// Absolute path to file to write the events.
        /// write file to temp folder, one folder for session
        /// and one file for a guid, file will include all events.
        /// </summary>
        public string FilePath { get; set; } = Path.Combine(Path.GetTempPath(),
                                                      Path.Combine(System.Guid.NewGuid().ToString()),
                                                      $"{System.Guid.NewGuid()}.etl");
    }
}
