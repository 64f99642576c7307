/*
 * Models one ACPI core entry: a required core name and its required table list, with each table
 * deserialized into a subtype chosen by its Type.
 */
using System.Collections.Generic;

namespace PRINEREL.BiosTool.Net.Data {
    internal class AcpiCore {
        [Newtonsoft.Json.JsonProperty("Core", Required = Newtonsoft.Json.Required.Always)]
        internal string Core { get; set; } = null;

        [Newtonsoft.Json.JsonProperty("Tables", Required = Newtonsoft.Json.Required.Always)]
        internal IEnumerable<ACPITable> Tables { get; set; } = null;
    }
}
