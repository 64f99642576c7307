/*
 * Models an ACPI_DSM table entry: a required GUID list and an optional name that defaults to
 * empty.
 */
using System.Collections.Generic;

namespace PRINEREL.BiosTool.Net.Data {
    internal class ACPIDsm : ACPITable {
        [Newtonsoft.Json.JsonProperty("Type", Required = Newtonsoft.Json.Required.Always)]
        internal new string Type { get; set; } = "ACPI_DSM";

        [Newtonsoft.Json.JsonProperty("GUIDS", Required = Newtonsoft.Json.Required.Always)]
        internal IEnumerable<DSMGuid> Guids { get; set; } = null;

        [Newtonsoft.Json.JsonProperty("Name")]
        internal string Name { get; set; } = "";
    }
}
