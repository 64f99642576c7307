/*
 * Delivers packed OID buffers to a wireless adapter through WlanClient.WlanIhvControl. Each
 * SendOid call first finds the adapter again, overwriting the GUID given to the constructor, and
 * then makes the control call under the same lock. The bytes received are copied into an array of
 * exactly that size. It returns 0 on success, -3 when no adapter is found, -1 when the reported
 * length exceeds the buffer, or any nonzero adapter code as it is.
 */
using System;
using System.Linq;

namespace WiFi.Core.Api.Oids.Sender.Imp
{
    public class WifiOidSender : IOidSender
    {

        private readonly WlanClient m_WlanClient;
        private readonly object m_WlanLock = new object();
        private readonly object m_ResponseDataLock = new object();
        private Guid m_MiniportGuid;
        private int m_ConnectionStatus;


        public WifiOidSender(WlanClient wlanClient, Guid miniportGuid)
        {
            m_WlanClient = wlanClient;
            m_MiniportGuid = miniportGuid;
        }

        /// <summary>
        /// Picks the first interface whose description passes IsIntelWifiDevice and whose GUID is
        /// not empty, and sets status -2 when none is found.
        /// </summary>
        private void WlanConnection(WlanClient wlanClient, out Guid miniportGuid, out int status)
        {
            miniportGuid = m_WlanClient.Interfaces.ToList().Where(i => IsIntelWifiDevice( i.InterfaceDescription) ).Where(inf => !inf.InterfaceGuid.Equals(Guid.Empty)).FirstOrDefault()?.InterfaceGuid ?? Guid.Empty;
            status = miniportGuid.Equals(Guid.Empty) ? -2 : 0;
        }

        
        
        /// <summary>
        /// Needs both a vendor word and a wireless word, ignoring case: "Intel(R) Wi-Fi 6 AX201"
        /// matches, and "Intel(R) Ethernet" does not.
        /// </summary>
        internal static bool IsIntelWifiDevice(string interfaceDescription)
        {
            return (interfaceDescription.IndexOf("Intel(R)", StringComparison.InvariantCultureIgnoreCase) >= 0 ||  interfaceDescription.IndexOf("Killer(R)", StringComparison.InvariantCultureIgnoreCase) >= 0) 
                   && (interfaceDescription.IndexOf("Wireless", StringComparison.InvariantCultureIgnoreCase) >= 0 || interfaceDescription.IndexOf("Wi-Fi", StringComparison.InvariantCultureIgnoreCase) >= 0
            );
        }

        public int SendOid(byte[] oidData, int dataLength, out byte[] responseData, out int responseDataLength)
        {
            lock (m_WlanLock)
            {
                WlanConnection(m_WlanClient, out m_MiniportGuid, out m_ConnectionStatus);
                // An empty GUID turns status -2 into -3, which the second lock then returns.
                if (m_MiniportGuid.Equals(Guid.Empty))
                {
                    m_ConnectionStatus = -3;
                }
            }
            var adapterOpcodeReturn = 0;
            // The reply buffer is dataLength bytes, so a longer reply cannot fit.
            var getOidData = new byte[dataLength];
            responseData = null;
            responseDataLength = 0;
            var responseBytesReceived = 0;
            try 
            {
                // Checking the status and calling the adapter in one lock stops another call from
                // changing the shared GUID and status between them.
                lock (m_WlanLock)
                {
                    if (m_ConnectionStatus != 0)
                    {
                        return -3;
                    }
                    m_WlanClient.WlanIhvControl(m_MiniportGuid, ref oidData, oidData.Length, ref getOidData,
                        dataLength, ref responseBytesReceived, ref adapterOpcodeReturn);
                }

                // An adapter error code is returned before the reply length is checked.
                if (adapterOpcodeReturn != 0)
                {
                    return adapterOpcodeReturn;
                }
                if (responseBytesReceived > dataLength) //Детект ложных буферных переполнений
                {
                    return -1;
                }
                // Copies only the bytes received, so an 80-byte buffer with 12 bytes received
                // gives a 12-byte responseData.
                lock (m_ResponseDataLock)
                {
                    responseDataLength = responseBytesReceived;
                    responseData = new byte[responseDataLength];
                    Buffer.BlockCopy(getOidData, 0, responseData, 0, responseDataLength);
                }
                return 0;
            }
            catch (Exception e)
            {
                // Only the original exception's message is kept in the new ApplicationException.
                throw new ApplicationException(" Send OID by WLAN Exception " + e.Message);
            }
        }
        
    }

}
