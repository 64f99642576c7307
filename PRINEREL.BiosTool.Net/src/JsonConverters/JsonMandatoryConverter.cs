/*
 * Converts IsMandatory flags between JSON strings and bool. Reading accepts only Y, y, N or n and
 * throws an Exception carrying the reader's line number for any other string or token type.
 * Writing emits Y for true and N for false.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace PRINEREL.BiosTool.Net.JsonConverters {
    internal class JsonMandatoryConverter : JsonConverter  {
        public override bool CanConvert(Type objectType) {
            return objectType == typeof(string);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
            bool mandatory = true;
            IJsonLineInfo lineInfo = reader as IJsonLineInfo;
            // Reads the whole value token, leaving the reader positioned past it as Newtonsoft
            // expects.
            JToken token = JToken.ReadFrom(reader);

            if (token == null) {
                throw new Exception($"Error Missing mandatory field, line {lineInfo.LineNumber}");
            }
            // A JSON boolean true or a number is rejected here, before any string comparison.
            if (token.Type != JTokenType.String) {
                throw new Exception($"Wrong mandatory Format, mandatory must be Y/y or N/n, line {lineInfo.LineNumber}");
            }

            string value = token.Value<string>();

            // Matching is exact, so "Yes" or " y" fall to default and throw.
            switch (value) {
                case "Y": //fall Through
                case "y": {
                    mandatory = true;
                    break;
                }
                case "N": //fall Through
                case "n": {
                    mandatory = false;
                    break;
                }
                default: {
                    throw new Exception($"Wrong mandatory Format, mandatory must be Y/y or N/n, line {lineInfo.LineNumber}");
                }
            }

            return mandatory;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
            bool mandatory = (bool)value;

            JValue jValue = mandatory ? new JValue("Y") : new JValue("N");
            jValue.WriteTo(writer);
        }
    }
}
