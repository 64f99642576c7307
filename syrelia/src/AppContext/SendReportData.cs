/*
 * Holds a problem and its details, which Json.NET serializes under the property names problem and
 * details.
 */
using Newtonsoft.Json;
using System;

namespace syrelia.AppContext
{
    public class SendReportData
    {
        [JsonProperty]
        public string problem { get; set; }
        [JsonProperty]
        public string details { get; set; }
    }
}
