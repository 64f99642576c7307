/*
 * Sends OIDs through a WLAN provider, either as a query that returns data or as a set that returns
 * none. The providers are built lazily on the first call, or in the constructor when an OID id is
 * given, using the OID id current at that moment. All handlers share one static WlanClient. The
 * two public methods differ only in whether they report a bool or the raw error code.
 */
using System;
using WiFi.Core.Api.Oids.Data;
using WiFi.Core.Api.Oids.Data.Imp;
using WiFi.Core.Api.Oids.Sender;
using WiFi.Core.Api.Oids.Sender.Imp;

namespace WiFi.Core.Api.Command.Sender.Windows
{
    public class SendOidHandler : ISendOidHandler
    {
        OidPackageWithWifiDecbLh m_PackDecbLh;
        OidPackageWithWiFiDecb m_PackDecb;
        SendOidWlanProvider m_SendProvider;
        public SendOidHandler()
        {
            m_PackDecbLh = null;
            m_PackDecb = null;
            m_SendProvider = null;
        }
        public SendOidHandler(uint oidId) : this()
        {
            InitializeProviders(oidId);
        }
        /// <summary>
        /// The packets built here keep the OID id of this first call, and later calls pass their
        /// own id to the provider while reusing these packets. GetWlanClient(false) rethrows if the
        /// client cannot be created.
        /// </summary>
        void InitializeProviders(uint oidId)
        {
            m_PackDecbLh = new OidPackageWithWifiDecbLh(new WifiDecbLhOidPacketOperations(
                new WifiDecbLhOidPacket(oidId, 0x0001, 0)));
            //Type of OID Commands, 0x1 -> Ask paramenter value for given oid, 0x2 -> Apply parameter to oid
            m_PackDecb = new OidPackageWithWiFiDecb(new WifiDecbOidPacketOperations(new WifiDecbOidPacket(0)));
            m_SendProvider = new SendOidWlanProvider(new WifiOidPackage(m_PackDecb, m_PackDecbLh), new WifiOidSender(GetWlanClient(false),Guid.Empty));
        }
        public bool SendOid(uint oidId, IOidData data, bool responseRequired)
        {
            if (null == m_PackDecb)
            {
                InitializeProviders(oidId);
            }
            // Returns true only when the error code is zero.
            return SendOidPlus(oidId, data, responseRequired) == 0 ;
        }

        private int SendOidPlus(uint oidId, IOidData data, bool responseRequired)
        {
            if (null == m_PackDecb)
            {
                InitializeProviders(oidId);
            }
            int errorCode;
            if (responseRequired)
            {
                m_PackDecbLh.WifiDecbLhOidOperations.OidDecbLhOidPacket.Command = 1;
                byte[] response;
                m_SendProvider.SendQueryOid(oidId, data.DataToSend, data.DataToSend.Length, out response, out errorCode);
                // An empty reply array is stored as null, so callers see either real bytes or
                // null.
                data.ResponseData = response?.Length == 0 ? null : response;
            }
            else
            {
                m_PackDecbLh.WifiDecbLhOidOperations.OidDecbLhOidPacket.Command = 2;
                m_SendProvider.SendSetOid(oidId, data.DataToSend, out errorCode);
            }
            return errorCode;
        }

        public int SendOidWithStatus(uint oidId, IOidData data, bool responseRequired)
        {
            if (null == m_PackDecb)
            {
                InitializeProviders(oidId);
            }
            return SendOidPlus(oidId, data, responseRequired); 
        }

        private static WlanClient Client { get; set; }
        /// <summary>
        /// Returns the cached client or creates one. If creation throws, the cache is cleared and
        /// the exception is either rethrown or swallowed with null returned.
        /// </summary>
        private static WlanClient GetWlanClient(bool hideException = true)
        {
            try
            {
                return (Client) ?? (Client = new WlanClient(false));
            }
            catch (Exception)
            {
                Client = null;
                if (hideException == false)
                {
                    throw;
                }
                return Client;
            }
        }

        /// <summary>
        /// Runs once, before the type is first used, and hides creation errors so the type still
        /// loads; the first InitializeProviders call then tries again.
        /// </summary>
        static SendOidHandler()
        {
            GetWlanClient();
        }

    }
}
