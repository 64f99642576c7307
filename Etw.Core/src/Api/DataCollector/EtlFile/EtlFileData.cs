using System.Collections.Generic;

namespace Etw.Core.Api.DataCollector.EtlFile
{
    /// <summary>
    /// Only ManifestFilePath affects which collector the factory picks. Filters starts empty and
    /// cannot be replaced.
    /// </summary>
    public class EtlFileData
    {
        /// <summary>
        /// Manifest file to use for formatting purpose.Only for custom provider!
        /// The assembly where also needs to be present.
        /// </summary>
        public string ManifestFilePath { get; set; }

        /// <summary>
        /// Filters which data to grab.
        /// </summary>
        public IList<string> Filters { get; } = new List<string>();
    }
}
