/*
 * Root of the BIOS configuration: required file and schema version strings, plus optional ACPI
 * cores and UEFI tables, which ExtractTable narrows to one table name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINEREL.BiosTool.Net.Data {
    internal class BiosConf {
        [Newtonsoft.Json.JsonProperty("FileVersion", Required = Newtonsoft.Json.Required.Always)]
        internal string FileVersion { get; set; } = null;

        [Newtonsoft.Json.JsonProperty("SchemaVersion", Required = Newtonsoft.Json.Required.Always)]
        internal string SchemaVersion { get; set; } = null;

        [Newtonsoft.Json.JsonProperty("ACPI", Required = Newtonsoft.Json.Required.Default)]
        internal IEnumerable<AcpiCore> ACPI { get; set; } = null;

        [Newtonsoft.Json.JsonProperty("UEFI", Required = Newtonsoft.Json.Required.Default)]
        internal IEnumerable<UEFITable> UEFI { get; set; } = null;

        /// <summary>
        /// Keeps the versions, the UEFI tables named tableName and, for each ACPI core, only the
        /// ACPI_METHOD tables with that name. Cores stay even when left empty, and ACPI_DSM tables
        /// drop out; the Type test runs before the cast, so those are never cast to ACPIMethod.
        /// Where and Select are deferred, so filtering runs on enumeration over conf's own
        /// collections, and conf.UEFI and conf.ACPI must be non-null.
        /// </summary>
        internal static BiosConf ExtractTable(BiosConf conf, string tableName) {
            BiosConf biosConf = new BiosConf {
                FileVersion = conf.FileVersion,
                SchemaVersion = conf.SchemaVersion,
                UEFI = conf.UEFI.Where(table => table.Name == tableName),
                ACPI = conf.ACPI.Select(core => new AcpiCore {
                    Core = core.Core,
                    Tables = core.Tables.Where(
                            table => table.Type == "ACPI_METHOD" && ((Data.ACPIMethod)table).Name == tableName
                        )
                })
            };

            return biosConf;
        }

    }
}
