/*
 * Simple property holder for outgoing bytes and any reply of an OID call.
 */
using WiFi.Core.Api.Oids.Data;

namespace WiFi.Core.Api.Command.Sender.Windows
{
    public class SendOidData : IOidData
    {
        public byte[] DataToSend { get; set; }
        public int SendDataLength { get; set; }
        public byte[] ResponseData { get; set; }
        public int ResponseDataLength { get; set; }
    }
}
