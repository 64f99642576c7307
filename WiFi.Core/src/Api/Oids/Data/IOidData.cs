/*
 * Carries outgoing OID bytes and the returned reply, each with a length.
 */
namespace WiFi.Core.Api.Oids.Data
{
    public interface IOidData
    {
        byte[] DataToSend { get; set; }
        int SendDataLength { get; set; }
        byte[] ResponseData { get; set; }
        int ResponseDataLength { get; set; }
    }
}
