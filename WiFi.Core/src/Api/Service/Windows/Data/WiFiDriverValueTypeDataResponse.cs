/*
 * Driver response holding a single value-type result, assigned only within this assembly.
 */
namespace WiFi.Core.Api.Service.Windows.Data
{
    public class WiFiDriverValueTypeDataResponse<TResponseType> : WiFiDriverDataResponseBase where TResponseType : struct
    {
        public TResponseType OidResponseData { get; internal set; }
    }
}
