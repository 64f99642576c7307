/*
 * Models an ACPI_METHOD table entry: its name, a Y/N mandatory flag, optional error and warning
 * texts, and the revisions it may take. The lookups pick the first revision that matches a number
 * or is flagged mandatory.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using PRINEREL.BiosTool.Net.JsonConverters;

namespace PRINEREL.BiosTool.Net.Data {
    internal class ACPIMethod : ACPITable {
        internal bool IsMandatory() {
            return Mandatory;
        }

        /// <summary>
        /// Returns the first revision whose number equals revision, or null when none matches.
        /// </summary>
        internal AcpiTableRevision GetRevision(uint revision) {
            return Revisions.FirstOrDefault(rev => rev.Revision == revision);
        }

        /// <summary>
        /// Returns the first revision flagged mandatory, or null when none is.
        /// </summary>
        internal AcpiTableRevision GetMandatoryRev() {
            return Revisions.FirstOrDefault(rev => rev.Mandatory);
        }

        [JsonProperty("Name", Required = Required.Always)]
        internal string Name { get; set; } = null;

        [JsonProperty("Description")]
        internal string Description { get; set; } = null;

        [JsonProperty("IsMandatory", Required = Required.Always)]
        [JsonConverter(typeof(JsonMandatoryConverter))]
        internal bool Mandatory { get; set; } = true;

        [JsonProperty("Error")]
        internal string Error { get; set; } = null;

        [JsonProperty("Warning")]
        internal string Warning { get; set; } = null;

        /// <summary>
        /// Stays UInt32.MaxValue when the key is absent from the JSON.
        /// </summary>
        [JsonProperty("CurrentRevision")]
        internal uint CurrentRevision { get; set; } = UInt32.MaxValue;

        [JsonProperty("Revisions", Required = Required.Always)]
        internal IEnumerable<AcpiTableRevision> Revisions { get; set; } = null;
    }
}
