/*
 * Serializes and deserializes reference types with System.Text.Json's default options; FromJson
 * throws JsonException on malformed text.
 */
using System.Text.Json;

namespace Types.Extensions.Json
{
    public static class JsonExtensions
    {
        public static string ToJson<T> (this T anyClass) where T:class 
        {
            return JsonSerializer.Serialize(anyClass);
        }

        public static T FromJson<T>(this string json) where T:class
        {
            return JsonSerializer.Deserialize<T>(json);
        }
    }
}
