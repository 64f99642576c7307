/*
 * Declares the JSON-bound model for DSM GUIDs, revisions and functions, SGOM country tables and
 * fields, generic table fields and UEFI tables. Newtonsoft attributes mark the required keys,
 * custom converters turn Y/N flags, GUIDs and scope arrays into values, and JsonSubtypes picks
 * concrete field classes from a type key. Values read back are written into Value properties in
 * declaration order by SetFunctions or SetValues, and IsValid then checks each one against its
 * Scope or type rule. Sizes are summed in bits and rounded up to bytes where asked.
 */
using PRINEREL.BiosTool.Net.JsonConverters;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using PRINEREL.BiosTool.Net.Service;

namespace PRINEREL.BiosTool.Net.Data {
    /// <summary>
    /// One function of a DSM revision. Value stays -1 until SetFunctions stores a result, and
    /// IsValid hands the range check to Scope.
    /// </summary>
    internal class DSMFunction {
        internal bool IsValid() {
            return Scope.IsInScope(Value);
        }

        internal bool IsMandatory() {
            return Mandatory;
        }

        [JsonProperty("Function", Required = Required.Always)]
        internal string Function { get; set; } = null;

        [JsonProperty("Name")]
        internal string Name { get; set; } = null;

        [JsonProperty("Description")]
        internal string Description { get; set; } = null;

        [JsonProperty("IsMandatory", Required = Required.Always)]
        [JsonConverter(typeof(JsonMandatoryConverter))]
        internal bool Mandatory { get; set; } = true;

        /// <summary>
        /// Parsed by JsonScopeConverter, which rejects anything but a JSON array.
        /// </summary>
        [JsonProperty("Scope", Required = Required.Always)]
        [JsonConverter(typeof(JsonScopeConverter))]
        internal BiosFieldScope Scope { get; set; } = null;

        [JsonProperty("Error")]
        internal string Error { get; set; } = null;

        [JsonProperty("Warning")]
        internal string Warning { get; set; } = null;

        [JsonProperty("Value")]
        internal int Value { get; set; } = -1;
    }

    /// <summary>
    /// One DSM GUID entry with its Y/N mandatory flag, optional messages and the revisions it
    /// supports.
    /// </summary>
    internal class DSMGuid {
        [JsonProperty("GUID", Required = Required.Always)]
        [JsonConverter(typeof(JsonGuidConverter))]
        internal Guid Guid { get; set; }

        [JsonProperty("Name")]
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

        [JsonProperty("Revisions", Required = Required.Always)]
        internal IEnumerable<DSMRevision> Revisions { get; set; } = null;

        /// <summary>
        /// Returns the number of the first revision flagged mandatory, or 0 when none is, unlike
        /// the lookups that return null.
        /// </summary>
        internal uint GetMandatoryRev() {
            uint revision = 0;

            var mandatoryRevs = Revisions.Where(rev => rev.Mandatory);

            if (mandatoryRevs.Any()) {
                revision = mandatoryRevs.First().Revision;
            }

            return revision;
        }

        /// <summary>
        /// Returns the first revision whose number equals revision, or null when none matches.
        /// </summary>
        internal DSMRevision GetRevision(uint revision) {
            DSMRevision foundRevision = null;

            var revisions = Revisions.Where(rev => rev.Revision == revision);

            if (revisions.Any()) {
                foundRevision = revisions.First();
            }

            return foundRevision;
        }

        internal bool IsMandatory() {
            return Mandatory;
        }
    }

    /// <summary>
    /// One DSM revision; the JSON must supply Revision, so the UInt32.MaxValue default shows only
    /// on objects built in code.
    /// </summary>
    internal class DSMRevision {
        [JsonProperty("Revision", Required = Required.Always)]
        internal uint Revision { get; set; } = UInt32.MaxValue;

        [JsonProperty("Name")]
        internal string Name { get; set; } = null;

        [JsonProperty("Description")]
        internal string Description { get; set; } = null;

        [JsonProperty("IsMandatory", Required = Required.Always)]
        [JsonConverter(typeof(JsonMandatoryConverter))]
        internal bool Mandatory { get; set; } = true;

        [JsonProperty("Functions", Required = Required.Always)]
        internal IEnumerable<DSMFunction> Functions { get; set; } = null;

        /// <summary>
        /// Pairs values by position with Functions in enumeration order and stores each as int.
        /// values needs at least as many entries as there are functions, or indexing throws; extra
        /// entries are ignored.
        /// </summary>
        internal void SetFunctions(uint[] values) {
            uint index = 0;

            foreach (var function in Functions) {
                function.Value = (int)values[index];

                ++index;
            }
        }
    }

    /// <summary>
    /// ACPI table variant that holds only a required list of DSM GUIDs.
    /// </summary>
    internal class DSMTable : ACPITable {
        [JsonProperty("GUIDS", Required = Required.Always)]
        internal IEnumerable<DSMGuid> Guids { get; set; } = null;

    }

    /// <summary>
    /// One country row of the SGOM database: its ISO-3166 code, its name and a WGDS entry value,
    /// which is 0 when the key is absent.
    /// </summary>
    internal class SGOMFileDBEntry {
        [JsonProperty("ISO-3166")]
        internal string CountryCode { get; set; } = null;

        [JsonProperty("Name")]
        internal string Name { get; set; } = null;

        [JsonProperty("SGOM_WGDS_ENTRY")]
        internal uint WGDSValue { get; set; } = 0;
    }

    /// <summary>
    /// Root of the SGOM database file; SchemaVersion is 1 when the key is absent, and Countries
    /// stays null without a COUNTRIES key.
    /// </summary>
    internal class SGOMFileDB {
        [JsonProperty("SGOM Schema Version")]
        internal uint SchemaVersion { get; set; } = 1;

        [JsonProperty("COUNTRIES")]
        internal List<SGOMFileDBEntry> Countries { get; set; } = null;
    }

    /// <summary>
    /// An SGOM table that Source marks as BIOS or JSON, holding its fields plus an optional GUID,
    /// messages and a required revision.
    /// </summary>
    [JsonConverter(typeof(JsonSubTypes.JsonSubtypes), "source")]
    [JsonSubTypes.JsonSubtypes.KnownSubType(typeof(SgomTableField), SgomTable.BIOS_SOURCE)]
    [JsonSubTypes.JsonSubtypes.KnownSubType(typeof(SgomTableField), SgomTable.JSON_SOURCE)]

    internal class SgomTable {
        [JsonProperty("source", Required = Required.Always)]
        internal string Source { get; set; } = null;

        [JsonProperty("error")]
        internal string Error { get; set; } = null;

        [JsonProperty("warning")]
        internal string Warning { get; set; } = null;

        [JsonProperty("GUID")]
        [JsonConverter(typeof(JsonGuidConverter))]
        internal Guid GUID { get; set; }

        [JsonProperty("currentRevision", Required = Required.Always)]
        internal uint CurrentRevision { get; set; } = UInt32.MaxValue;

        [JsonProperty("fields", Required = Required.Always)]
        internal IEnumerable<SgomTableField> Fields { get; set; } = null;

        /// <summary>
        /// True only when every field passes its own IsValid, so an empty field list counts as
        /// valid; being get-only, it is written out as isValid but never read back.
        /// </summary>
        [JsonProperty("isValid")]
        internal bool IsValid {
            get {
                return Fields.All(f => f.IsValid);
            }
        }
        /// <summary>
        /// Total bit width of the fields: three WGDS fields at 4 bits and one UINT8 at 8 give 20.
        /// </summary>
        internal long Size {
            get {
                return Fields.Sum(f => f.Size);
            }
        }

        /// <summary>
        /// Rounds the bit total up to whole bytes through double division: 20 bits give 3 bytes.
        /// </summary>
        internal uint SizeInBytes {
            get {
                return (uint)Math.Ceiling(Size / (double)8);
            }
        }

        public const string BIOS_SOURCE = "BIOS";
        public const string JSON_SOURCE = "JSON";
    }

    /// <summary>
    /// Holds an SGOM database file path and a compare flag that is false unless set.
    /// </summary>
    internal class SgomTableParams {
        [JsonProperty("sgomDBFile")]
        internal string SgomDBFile { get; set; } = null;

        [JsonProperty("compare")]
        internal bool Compare { get; set; } = false;
    }

    /// <summary>
    /// One SGOM field; the type key picks this class for both WGDS and UINT8.
    /// </summary>
    [JsonConverter(typeof(JsonSubTypes.JsonSubtypes), "type")]
    [JsonSubTypes.JsonSubtypes.KnownSubType(typeof(SgomTableField), "WGDS")]
    [JsonSubTypes.JsonSubtypes.KnownSubType(typeof(SgomTableField), "UINT8")]

    internal class SgomTableField {
        [JsonProperty("name", Required = Required.Always)]
        internal string Name { get; set; } = null;

        [JsonProperty("type", Required = Required.Always)]
        internal string Type { get; set; } = null;

        [JsonProperty("value", Required = Required.Always)]
        internal int Value { get; set; } = 0;

        /// <summary>
        /// Stays 0 when the comparedValue key is absent.
        /// </summary>
        [JsonProperty("comparedValue")]
        internal int ComparedValue { get; set; } = 0;

        [JsonProperty("description")]
        internal string Description { get; set; } = null;

        [JsonProperty("error")]
        internal string Error { get; set; } = null;

        [JsonProperty("warning")]
        internal string Warning { get; set; } = null;

        /// <summary>
        /// WGDS accepts 0 through 8 inclusive, UINT8 accepts any non-negative value with no upper
        /// bound, and any other type is invalid. Example: WGDS with Value 9 gives false, while
        /// UINT8 with 300 gives true.
        /// </summary>
        [JsonProperty("isValid")]
        internal bool IsValid {
            get {
                switch (Type) {
                    case "WGDS":
                        return Value >= 0 && Value <= 8;
                    case "UINT8":
                        return Value >= 0;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Width in bits: 4 for WGDS and 8 for every other type, unknown ones included.
        /// </summary>
        internal uint Size {
            get {
                switch (Type) {
                    case "WGDS":
                        return 4;
                    default:
                        return 8;
                }
            }
        }
    }

    /// <summary>
    /// A named group of value fields read as one unit; its size is the sum of its members.
    /// </summary>
    internal class TableCollectionField : TableField {

        [JsonProperty("Fields", Required = Required.Always)]
        internal IEnumerable<TableValueField> Fields { get; set; } = null;

        /// <summary>
        /// Writes fieldsData in order into the member fields, starting at the sequence's first
        /// element, so callers pass a sequence already skipped to this collection's start. It needs
        /// at least one entry per member, or ElementAt throws.
        /// </summary>
        internal void SetValues(IEnumerable<uint> fieldsData) {
            int index = 0;

            foreach (var field in Fields) {
                field.Value = (int)fieldsData.ElementAt(index);

                ++index;
            }
        }

        internal override uint Size() {
            uint size = 0;

            foreach (var field in Fields) {
                size += field.Size();
            }

            return size;
        }
    }

    /// <summary>
    /// Base field; through the Type key, JsonSubtypes maps the six numeric type names to
    /// TableValueField and Collection to TableCollectionField.
    /// </summary>
    [JsonConverter(typeof(JsonSubTypes.JsonSubtypes), "Type")]
    [JsonSubTypes.JsonSubtypes.KnownSubType(typeof(TableValueField), "UINT8")]
    [JsonSubTypes.JsonSubtypes.KnownSubType(typeof(TableValueField), "INT8")]
    [JsonSubTypes.JsonSubtypes.KnownSubType(typeof(TableValueField), "UINT16")]
    [JsonSubTypes.JsonSubtypes.KnownSubType(typeof(TableValueField), "INT16")]
    [JsonSubTypes.JsonSubtypes.KnownSubType(typeof(TableValueField), "UINT32")]
    [JsonSubTypes.JsonSubtypes.KnownSubType(typeof(TableValueField), "INT32")]
    [JsonSubTypes.JsonSubtypes.KnownSubType(typeof(TableCollectionField), "Collection")]

    internal abstract class TableField {
        [JsonProperty("Name", Required = Required.Always)]
        internal string Name { get; set; } = null;

        [JsonProperty("Type", Required = Required.Always)]
        internal string Type { get; set; } = null;

        [JsonProperty("Description")]
        internal string Description { get; set; } = null;

        /// <summary>
        /// Bit width per numeric type name, shared by all fields. Collection is not a key, and
        /// TableValueField indexes it directly, so a Type outside the six throws
        /// KeyNotFoundException.
        /// </summary>
        internal static Dictionary<string, uint> FieldTypes = new Dictionary<string, uint>() {
            {"UINT8", 8 },
            {"INT8", 8 },
            {"UINT16", 16 },
            {"INT16", 16 },
            {"UINT32", 32 },
            {"INT32", 32 }
        };

        /// <summary>
        /// Width in bits, not bytes.
        /// </summary>
        internal abstract uint Size();
    }

    internal class TableValueField : TableField {
        [JsonProperty("Error")]
        internal string Error { get; set; } = null;

        [JsonProperty("Scope", Required = Required.Always)]
        [JsonConverter(typeof(JsonScopeConverter))]
        internal BiosFieldScope Scope { get; set; } = null;

        /// <summary>
        /// Stays -1 until SetFields or SetValues stores a value read back.
        /// </summary>
        [JsonProperty("Value")]
        internal int Value { get; set; } = -1;

        internal override uint Size() {
            return FieldTypes[Type];
        }

        /// <summary>
        /// Bit width divided by 8: UINT16 gives 2, INT32 gives 4.
        /// </summary>
        internal uint SizeInBytes() {
            return FieldTypes[Type] / 8;
        }

        /// <summary>
        /// The range check lives in Scope; an unset Value of -1 is judged like any other.
        /// </summary>
        internal bool IsValid() {
            return Scope.IsInScope(Value);
        }
    }

    /// <summary>
    /// UEFI table entry found by GUID, with a Y/N mandatory flag, optional messages and revisions
    /// laid out like ACPI table revisions.
    /// </summary>
    internal class UEFITable {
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

        [JsonProperty("GUID", Required = Required.Always)]
        [JsonConverter(typeof(JsonGuidConverter))]
        internal Guid GUID { get; set; }

        [JsonProperty("Type", Required = Required.Always)]
        internal string Type { get; set; } = null;

        /// <summary>
        /// Stays UInt32.MaxValue when the key is absent.
        /// </summary>
        [JsonProperty("CurrentRevision")]
        internal uint CurrentRevision { get; set; } = UInt32.MaxValue;

        [JsonProperty("Revisions", Required = Required.Always)]
        internal IEnumerable<AcpiTableRevision> Revisions { get; set; } = null;

        internal bool IsMandatory() {
            return Mandatory;
        }

        /// <summary>
        /// Returns the first revision whose number equals revision, or null when none matches.
        /// </summary>
        internal AcpiTableRevision GetRevision(uint revision) {
            var selectedRevision = Revisions.Where(rev => rev.Revision == revision);

            if (selectedRevision.Any()) return selectedRevision.First();
            else return null;
        }

        /// <summary>
        /// Returns the first revision flagged mandatory, or null when none is.
        /// </summary>
        internal AcpiTableRevision GetMandatoryRevision() {
            var mandatoryRevision = Revisions.Where(rev => rev.Mandatory);

            if (mandatoryRevision.Any()) return mandatoryRevision.First();
            else return null;
        }
    }
}
