/*
 * Driver response holding a sequence of value-type results, settable only within this assembly.
 */
namespace WiFi.Core.Api.Service.Windows.Data
{
    using System.Collections.Generic;

    public class WiFiDriverArrayValueTypeDataResponse<TResponseType> : WiFiDriverDataResponseBase where TResponseType : struct
    {
        public IEnumerable<TResponseType> OidResponseData { get; internal set; }
    }
}
