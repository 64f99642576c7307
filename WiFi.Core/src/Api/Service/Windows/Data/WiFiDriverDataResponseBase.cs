/*
 * Common base giving every driver response type its result header.
 */
namespace WiFi.Core.Api.Service.Windows.Data
{
    public abstract class WiFiDriverDataResponseBase
    {
        public WiFiDriverResponseHeader OidResponseHeader { get; set; }
    }
}
