using System;
using System.Globalization;
using Newtonsoft.Json;

namespace Wtf.Net.Imp.Utility
{
    /// <summary>
    /// Turns call and event data into the text that travels through the runtime and back, the way
    /// the handlers read and write it: a string or primitive as plain text, anything else as JSON.
    /// </summary>
    internal static class WtfDataConverter
    {
        internal static string ToText(object data) =>
            data is string || (data != null && data.GetType().IsPrimitive)
                ? Convert.ToString(data, CultureInfo.InvariantCulture)
                : JsonConvert.SerializeObject(data);

        internal static TData FromText<TData>(string text)
        {
            var type = typeof(TData);
            if (type == typeof(string)) return (TData)(object)text;
            if (string.IsNullOrEmpty(text)) return default(TData);
            return type.IsPrimitive
                ? (TData)Convert.ChangeType(text, type, CultureInfo.InvariantCulture)
                : JsonConvert.DeserializeObject<TData>(text);
        }
    }
}
