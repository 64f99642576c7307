/*
 * Carries a validated BIOS spec as version strings, ACPI and UEFI entries kept as raw JSON arrays,
 * and a validity flag, serialized through Newtonsoft.Json.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PRINEREL.BiosTool.Net.Data
{
    /// <summary>
    /// Validated ACPI and UEFI names and values.
    /// </summary>
    internal class ValidatedBiosConf
    {
        /// <summary>
        /// Not required, so JSON without "isValid" leaves this false.
        /// </summary>
        [JsonProperty("isValid")]
        internal bool Valid { get; set; }

        /// <summary>
        /// Required.Always makes deserialization throw when this key is absent or null, as for the
        /// three below.
        /// </summary>
        [JsonProperty("FileVersion", Required = Required.Always)]
        internal string FileVersion { get; set; } = null;

        [JsonProperty("SchemaVersion", Required = Required.Always)]
        internal string SchemaVersion { get; set; } = null;

        [JsonProperty("ACPI", Required = Required.Always)]
        internal JArray ACPI { get; set; } = null;

        [JsonProperty("UEFI", Required = Required.Always)]
        internal JArray UEFI { get; set; } = null;
    }
}
