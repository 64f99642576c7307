/*
 * Pairs a numeric OID identifier with the data object sent under it.
 */
namespace WiFi.Core.Api.Service.Windows.Data
{
    public class WiFiDriverOid<TOidType> where TOidType : class
    {
        public uint OidId { get; set; }

        public TOidType OidData { get; set; }
    }
}
