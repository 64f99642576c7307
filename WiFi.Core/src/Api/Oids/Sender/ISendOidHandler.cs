/*
 * Sends an OID with data and reports the outcome as a bool or a status code.
 */
using WiFi.Core.Api.Oids.Data;

namespace WiFi.Core.Api.Oids.Sender
{
    public interface ISendOidHandler
    {
        bool SendOid(uint oidId,IOidData data,bool responseRequired);
        int SendOidWithStatus(uint oidId, IOidData data, bool responseRequired);
    }
}
