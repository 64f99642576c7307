/*
 * Describes one revision of a table as an ordered list of fields, some of which are collections of
 * value fields. SetFields writes raw values into the value fields in that flattened order.
 * GetFieldsByOrder returns them in the same order, and the size methods total the fields' bit
 * widths.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using PRINEREL.BiosTool.Net.JsonConverters;

namespace PRINEREL.BiosTool.Net.Data {
    internal class AcpiTableRevision {
        [JsonProperty("Revision", Required = Required.Always)]
        internal uint Revision { get; set; }

        [JsonProperty("Name")]
        internal string Name { get; set; } = null;

        [JsonProperty("Description")]
        internal string Description { get; set; } = null;

        [JsonProperty("IsMandatory", Required = Required.Always)]
        [JsonConverter(typeof(JsonMandatoryConverter))]
        internal bool Mandatory { get; set; } = true;

        [JsonProperty("Fields", Required = Required.Always)]
        internal IEnumerable<TableField> Fields { get; set; } = null;

        /// <summary>
        /// Consumes fieldsData in declaration order: one value per plain field and one per inner
        /// field of a collection. Example: fields UINT8, a Collection of three and INT16, with data
        /// a..e, give UINT8=a, the collection b,c,d and INT16=e. fieldsData needs at least that
        /// many entries, or ElementAt throws.
        /// </summary>
        internal void SetFields(IEnumerable<uint> fieldsData) {
            int index = 0;

            foreach (var field in Fields) {
                if (field.Type == "Collection") {
                    var collectionField = (TableCollectionField)field;

                    collectionField.SetValues(fieldsData.Skip(index));

                    // Moves past every value the collection just took, so the next field reads
                    // after them.
                    index += collectionField.Fields.Count();
                }
                else {
                    var valueField = (TableValueField)field;

                    valueField.Value = (int)fieldsData.ElementAt(index);
                    ++index;
                }
            }
        }

        internal uint GetSize() {
            uint size = 0;

            foreach (var field in Fields) {
                size += field.Size();
            }

            return size;
        }

        /// <summary>
        /// Same bit total as GetSize, rounded up to whole bytes; dividing as double keeps the
        /// fraction for Ceiling, so 20 bits give 3.
        /// </summary>
        internal uint GetSizeInBytes() {
            uint size = 0;

            foreach (var field in Fields) {
                size += field.Size();
            }

            return (uint)System.Math.Ceiling(size / (double)8);
        }

        /// <summary>
        /// Flattens collections into their inner fields, giving the same order that SetFields
        /// fills.
        /// </summary>
        internal List<TableValueField> GetFieldsByOrder() {
            List<TableValueField> tableFields = new List<TableValueField>();

            foreach (var field in Fields) {
                if (field.Type == "Collection") {
                    var collectionField = (TableCollectionField)field;

                    tableFields.AddRange(collectionField.Fields);
                }
                else {
                    var valueField = (TableValueField)field;

                    tableFields.Add(valueField);
                }
            }

            return tableFields;
        }
    }
}
