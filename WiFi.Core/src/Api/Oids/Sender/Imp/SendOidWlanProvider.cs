/*
 * Sends a driver OID as a query or a set through two injected collaborators: IOidPackage packs the
 * OID id and payload into one request buffer, and IOidSender delivers it. Only the query path asks
 * for reply room and passes the reply back through UnPackOid; the set path keeps only the status.
 */
using System;
using WiFi.Core.Api.Oids.Data;

namespace WiFi.Core.Api.Oids.Sender.Imp
{
    public class SendOidWlanProvider
    {
        private readonly IOidPackage m_PackOid;
        private readonly IOidSender m_OidSender;

        public SendOidWlanProvider( IOidPackage packOid, IOidSender oidSender)
        {
            m_PackOid = packOid;
            m_OidSender = oidSender;
        }

        /// <summary>
        /// For example, a packed request of 20 bytes with a 4-byte payload and dataLength 64 asks
        /// for 20 + 60 = 80 bytes, while a dataLength of 2 keeps it at 20.
        /// </summary>
        public void SendQueryOid(uint oidId, byte[] dataToSend, int dataLength, out byte[] dataResponse, out int status)
        {
            dataResponse = null;

            m_PackOid.PackOid(oidId, dataToSend, out var data);
            // The reply buffer holds the headers and dataLength bytes of reply data, and is never
            // smaller than the request.
            var statusSendOid = m_OidSender.SendOid(data, data.Length + Math.Max(0, dataLength - (dataToSend?.Length ?? 0)), out var getData, out var dataGetLength);
            // On a nonzero sender status, UnPackOid is skipped and dataResponse stays null.
            if (statusSendOid != 0)
            {
                status = statusSendOid;
                return;
            }
            m_PackOid.UnPackOid(oidId, getData, out dataResponse);
            status = statusSendOid;
        }

        /// <summary>
        /// The reply room equals the request size, and the reply is discarded, so only the sender's
        /// status comes back.
        /// </summary>
        public void SendSetOid(uint oidId, byte[] dataToSend, out int status)
        {
            m_PackOid.PackOid(oidId, dataToSend, out var data);
            status  =m_OidSender.SendOid(data, data.Length, out _, out _);
        }
    }
}
