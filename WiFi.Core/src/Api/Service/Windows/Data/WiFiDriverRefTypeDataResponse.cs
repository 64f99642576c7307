/*
 * Driver response holding one reference-type result, assigned only within this assembly.
 */
namespace WiFi.Core.Api.Service.Windows.Data
{
    public class WiFiDriverRefTypeDataResponse<TResponseType> : WiFiDriverDataResponseBase where TResponseType : class
    {
        public TResponseType OidResponseData { get; internal set; }
    }
}
