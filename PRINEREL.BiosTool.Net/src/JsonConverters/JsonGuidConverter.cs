/*
 * Converts between JSON strings and System.Guid values for Newtonsoft.Json: reading accepts only a
 * string token that Guid.Parse can read and reports failures with the reader's line number, while
 * writing emits the braced, upper-case form.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace PRINEREL.BiosTool.Net.JsonConverters
{

    internal class JsonGuidConverter : JsonConverter
    {
        /// <summary>
        /// Matches only the string type, even though ReadJson returns a Guid.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(string);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            IJsonLineInfo lineInfo = reader as IJsonLineInfo;
            JToken token = JToken.ReadFrom(reader);
            if (null == token) throw new Exception("Error Missing Guid field, line " + lineInfo.LineNumber);
            // A JSON null, number or object stops here, before any parsing is tried.
            if (token.Type != JTokenType.String) throw new Exception("Wrong Guid Format, Should be a string, line " + lineInfo.LineNumber);

            var value = token.Value<string>();

            Guid guid;
            try
            {
                guid = Guid.Parse(value);
            }
            catch (Exception)
            {
                throw new Exception("Wrong Guid Format, guid cannot be parsed, line " + lineInfo.LineNumber);
            }

            return guid;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {

            //--  Generate Guid in the Var File with the current format "B" 
            var guid = (Guid)value;
            // Format B gives {XXXXXXXX-XXXX-XXXX-XXXX-XXXXXXXXXXXX}, and ToUpper turns hex digits
            // a–f into A–F.
            JToken token = new JValue(guid.ToString("B").ToUpper());
            writer.WriteValue(token);
        }
    }
}
