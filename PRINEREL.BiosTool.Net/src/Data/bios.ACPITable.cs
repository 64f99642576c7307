/*
 * Base for ACPI table entries; JsonSubtypes reads the Type key to build an ACPIDsm for ACPI_DSM or
 * an ACPIMethod for ACPI_METHOD.
 */
using Newtonsoft.Json;
using PRINEREL.BiosTool.Net.JsonConverters;

namespace PRINEREL.BiosTool.Net.Data {
    [JsonConverter(typeof(JsonSubTypes.JsonSubtypes), "Type")]
    [JsonSubTypes.JsonSubtypes.KnownSubType(typeof(ACPIDsm), "ACPI_DSM")]
    [JsonSubTypes.JsonSubtypes.KnownSubType(typeof(ACPIMethod), "ACPI_METHOD")]

    internal class ACPITable {
        [JsonProperty("Type", Required = Required.Always)]
        internal string Type { get; set; } = null;
    }
}
