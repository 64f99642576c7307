/*
 * Converts Scope values between JSON and BiosFieldScope. Reading requires an array token and
 * passes it to the BiosFieldScope constructor, while writing emits whatever ToJson returns. Read
 * failures throw an Exception carrying the reader's line number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using PRINEREL.BiosTool.Net.Service;

namespace PRINEREL.BiosTool.Net.JsonConverters {
    internal class JsonScopeConverter : JsonConverter {
        public override bool CanConvert(Type objectType) {
            return objectType == typeof(Array);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
            IJsonLineInfo lineInfo = reader as IJsonLineInfo;
            JToken token = JToken.ReadFrom(reader);

            if (token == null) {
                throw new Exception($"Error Missing Scope files, line {lineInfo.LineNumber}");
            }
            if (token.Type != JTokenType.Array) {
                throw new Exception($"Wrong Scope Format, Scope must be an array, line {lineInfo.LineNumber}");
            }

            // The token is handed over whole; parsing its elements is left to BiosFieldScope.
            BiosFieldScope scope = new BiosFieldScope(token);

            return scope;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
            // A null scope throws instead of being written as JSON null.
            if (value == null) {
                throw new Exception("Error Cannot serialize an empty scope");
            }

            var jValue = value as BiosFieldScope;

            JToken json = jValue.ToJson();

            json.WriteTo(writer);
        }

    }
}
