/*
 * Tracks one Bluetooth peer by MAC address and connection handle, and decides whether later events
 * belong to that peer. setMacAddressAndHandle learns the values from an event.
 * MatchMacAddressAndHandle filters events against the learned values, and resetMacAddressAndHandle
 * clears them. BtEventConfig puts each event name in a category, and the category chooses where
 * the values come from: a decimal "BTDeviceAddress" telemetry field, or hex bytes inside
 * "BIP_Data" at offsets that BtEventConfig supplies. Zero means "not learned" or "not found"
 * everywhere, so a real MAC or handle of zero cannot be tracked.
 */
using System;
using System.Linq;
using static BTAnalyzer.ParseEvent;

namespace BTAnalyzer
{
    class BtMatchMacHandle
    {
        /// <summary>
        /// Built from the event config JSON in the constructor and only queried afterwards, to get
        /// event categories and byte offsets.
        /// </summary>
        BtEventConfig btEventConfig = null;
        private TrinityContext.IServiceContext m_ServiceContext;
        /// <summary>
        /// Zero until a MAC is learned; the HCI path fills only the low 48 bits.
        /// </summary>
        public ulong macAddress = 0;
        public UInt16 connectionHandle = 0;

        public BtMatchMacHandle(string BTEventConfigJson, TrinityContext.IServiceContext serviceContext )
        {
            btEventConfig = new BtEventConfig(BTEventConfigJson);
            m_ServiceContext = serviceContext;
        }

        public void resetMacAddressAndHandle()
        {
            macAddress = 0;
            connectionHandle = 0;
        }

        /// <summary>
        /// Turns the RSSI field into a signed value by subtracting 255; for example "200" gives
        /// -55. A missing field returns FLOW_RSSI_INIT unchanged. Convert.ToInt16 throws on
        /// non-numeric text or values outside the Int16 range, and that exception is not caught
        /// here.
        /// </summary>
        public int  GetTelemetryEventRSSI(string eventJsonData, string analyzerName, string eventName, int FLOW_RSSI_INIT)
        {
            ParseEvent parseEvent = new ParseEvent(m_ServiceContext);
            string strRSSI = "";
            int signedRSSI = FLOW_RSSI_INIT;

            strRSSI = parseEvent.getEventFilterValue(eventJsonData, "RSSI");
            if (strRSSI == "")
            {
                m_ServiceContext.Logger.Debug("GetTelemetryEventRSSI:" + analyzerName + ", " + eventName + "  Error: RSSI does not exist in " + eventJsonData, 0);
                return signedRSSI;
            }

            signedRSSI = Convert.ToInt16(strRSSI) - 255;
            return signedRSSI;

        }

        public bool isTelemetryEventContainRSSI(string eventName)
        {
            return btEventConfig.isTelemetryEventContainRSSI(eventName);
        }

        /// <summary>
        /// Stores the handle only when the event yields a non-zero one, so a failed read leaves the
        /// old handle in place.
        /// </summary>
        void setHandle(string eventJsonData, string analyzerName, string eventName)
        {
            UInt16 handle = GetHandleFromHCIEvent(eventJsonData, analyzerName, eventName);
            if (handle == 0)
            {
                return;
            }
            connectionHandle = handle;
            m_ServiceContext.Logger.Debug("setHandle: Analyzer:" + analyzerName + " Event:" + eventName + " MAC Address:0x" + macAddress.ToString("X12") + ":  Connection Handle:0x" + connectionHandle.ToString("X4"), 0);
            return;

        }

        /// <summary>
        /// Returns true when the event may belong to the tracked peer. If the event is in a MAC
        /// category and a MAC is known, the MAC must match. For MAC+handle events, the first match
        /// stores the handle and later matches must also agree on the handle. In every other case,
        /// a known handle must match when the event carries one. Events that carry a MAC or handle
        /// are discarded while a MAC is known but no handle is.
        /// </summary>
        public bool MatchMacAddressAndHandle(string eventJsonData, string analyzerName, string eventName)
        {
            if( (btEventConfig.IsMacOnlyInTelemetryEvent(eventName) || btEventConfig.IsMacOnlyInHCIEvent(eventName) || btEventConfig.IsMacAndHandleInHCIEvent(eventName))
                && macAddress!=0 )
            {
                if( ! MatchMacAddress(eventJsonData, analyzerName, eventName) )
                {
                    return false;
                }
                if (btEventConfig.IsMacAndHandleInHCIEvent(eventName))
                {
                    if(connectionHandle == 0)
                    {
                        setHandle(eventJsonData, analyzerName, eventName);
                    }
                    else
                    {
                        if (!MatchConnectionHandle(eventJsonData, analyzerName, eventName))
                        {
                            m_ServiceContext.Logger.Debug("MatchMacAddressAndHandle:" + analyzerName + " Error: Connection Handle:0x" + connectionHandle.ToString("X4") + " does not matches - discard",0);
                            return false;
                        }
                    }
                }
                return true;
            }
            // This point is reached when the event is not in a MAC category or no MAC has been
            // learned yet.
            if(connectionHandle!=0 && btEventConfig.IsHandleExistInHCIEvent(eventName))
            {
                if (!MatchConnectionHandle(eventJsonData, analyzerName, eventName))
                {
                    return false;
                }
            }
            // Until a handle is learned for a known MAC, MAC or handle events that are not checked
            // above cannot be tied to the peer, so they are rejected.
            if( btEventConfig.IsEventContainsMacOrHandle(eventName) )
            {
                if (connectionHandle == 0 && macAddress!= 0)
                {
                    m_ServiceContext.Logger.Debug("MatchMacAddressAndHandle:" + analyzerName + " Connection Handle == 0 and Mac != 0, 0x" + macAddress.ToString("X12") + "  - discard", 0);
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// The categories are tested in order and only the first that fits acts. A telemetry MAC is
        /// stored only while none is known, and a different MAC is only logged. An HCI MAC+handle
        /// event replaces both values when either differs. An HCI MAC-only event replaces the MAC.
        /// A handle-only event stores the handle only while none is known. A zero read leaves the
        /// state unchanged.
        /// </summary>
        public void setMacAddressAndHandle(string eventJsonData, string analyzerName, string eventName)
        {

            if(btEventConfig.IsMacOnlyInTelemetryEvent(eventName))
            {
                ulong mac = GetMacFromTelemetryEvent(eventJsonData, analyzerName, eventName); 
                if(mac == 0)
                {
                    return;
                }
                if (macAddress != mac)
                {
                    if (macAddress == 0)
                    {
                        macAddress = mac;
                        m_ServiceContext.Logger.Debug("setMacAddressAndHandle: Analyzer:" + analyzerName + " Event:" + eventName + " MAC Address:0x" + macAddress.ToString("X12") + ":  Connection Handle:0x" + connectionHandle.ToString("X4"), 0);
                    }
                    else
                        m_ServiceContext.Logger.Debug("setMacAddressAndHandle: Analyzer:" + analyzerName + " Event:" + eventName + " Error: MAC Address:0x" + macAddress.ToString("X12") + " !=  MAC Address:0x" + mac.ToString("X12"), 0);
                }
            }else if (btEventConfig.IsMacAndHandleInHCIEvent(eventName))
            {
                ulong mac = GetMacFromHCIEvent(eventJsonData, analyzerName, eventName);
                if(mac == 0)
                {
                    return;
                }
                UInt16 handle = GetHandleFromHCIEvent(eventJsonData, analyzerName, eventName);
                if(handle == 0)
                {
                    return;
                }
                // Both values are overwritten together, so the tracked pair follows a new
                // connection seen in this kind of event.
                if( connectionHandle != handle || macAddress != mac)
                {
                    macAddress = mac;
                    connectionHandle = handle;
                    m_ServiceContext.Logger.Debug("setMacAddressAndHandle: Analyzer:" + analyzerName + " Event:" + eventName + " MAC Address:0x" + macAddress.ToString("X12") + ":  Connection Handle:0x" + connectionHandle.ToString("X4"), 0);
                }
            }
            else if (btEventConfig.IsMacOnlyInHCIEvent(eventName))
            {
                ulong mac = GetMacFromHCIEvent(eventJsonData, analyzerName, eventName);
                if (mac == 0)
                {
                    return;
                }
                if (macAddress != mac)
                {
                    macAddress = mac;
                    m_ServiceContext.Logger.Debug("setMacAddressAndHandle: Analyzer:" + analyzerName + " Event:" + eventName + " MAC Address:0x" + macAddress.ToString("X12") + ":  Connection Handle:0x" + connectionHandle.ToString("X4"), 0);
                }

            }else if(btEventConfig.IsHandleOnlyInHCIEvent(eventName))
            {
                UInt16 handle = GetHandleFromHCIEvent(eventJsonData, analyzerName, eventName);
                if (handle == 0)
                {
                    return;
                }

                if (connectionHandle != handle )
                {
                    if( connectionHandle == 0)
                    {
                        connectionHandle = handle;
                        m_ServiceContext.Logger.Debug("setMacAddressAndHandle: Analyzer:" + analyzerName + " Event:" + eventName + " MAC Address:0x" + macAddress.ToString("X12") + ":  Connection Handle:0x" + connectionHandle.ToString("X4"), 0);
                    } else
                        m_ServiceContext.Logger.Debug("setMacAddressAndHandle: Analyzer:" + analyzerName + " Event:" + eventName + " Error: 0x" + connectionHandle.ToString("X4") + " !=  MAC Address:0x" + handle.ToString("X4"), 0);
                }
            }
        }

        /// <summary>
        /// A zero handle from the event, meaning an unknown offset or missing BIP_Data, counts as a
        /// mismatch.
        /// </summary>
        public bool MatchConnectionHandle(string eventJsonData, string analyzerName, string eventName)
        {
            UInt16 eventHandle = GetHandleFromHCIEvent(eventJsonData, analyzerName, eventName);
            if (eventHandle == 0)
            {
                return false;
            }

            if (eventHandle != connectionHandle)
            {
                m_ServiceContext.Logger.Debug("MatchConnectionHandle: Analyzer:" + analyzerName + " Event:" + eventName + "  Connection Handle:0x" + connectionHandle.ToString("X4") + " does not match Event Handle " + eventHandle.ToString("X4") + " - Discarded", 0);
                return false;
            }
            m_ServiceContext.Logger.Debug("MatchConnectionHandle: Analyzer:" + analyzerName + " Event:" + eventName + "  Connection Handle:0x" + connectionHandle.ToString("X4") + " match Event Handle " + eventHandle.ToString("X4"), 0);

            return true;
        }

        /// <summary>
        /// The MAC is read from the telemetry field for telemetry-MAC events and from BIP_Data for
        /// every other category; a zero read counts as a mismatch.
        /// </summary>
        bool MatchMacAddress(string eventJsonData, string analyzerName, string eventName)
        {
            ulong mac = 0;
            if (btEventConfig.IsMacOnlyInTelemetryEvent(eventName))
            {
                mac = GetMacFromTelemetryEvent(eventJsonData, analyzerName, eventName);
                if (mac == 0)
                {
                    return false;
                }
                if (mac!= macAddress)
                {
                    m_ServiceContext.Logger.Debug("MatchMacAddress: Analyzer:" + analyzerName + " Event:" + eventName + "  MAC Address:0x" + macAddress.ToString("X4") + " does not match Event MAC " + mac.ToString("X4") + " - Discarded", 0);
                    return false;
                }
                m_ServiceContext.Logger.Debug("MatchMacAddress: Analyzer:" + analyzerName + " Event:" + eventName + "  MAC Address:0x" + macAddress.ToString("X4") + " match Event MAC " + mac.ToString("X4"), 0);
                return true;
            }

            mac = GetMacFromHCIEvent(eventJsonData, analyzerName, eventName);
            if (mac == 0)
            {
                return false;
            }
            if (mac != macAddress)
            {
                m_ServiceContext.Logger.Debug("MatchMacAddress: Analyzer:" + analyzerName + " Event:" + eventName + "  MAC Address:0x" + macAddress.ToString("X4") + " does not match Event MAC " + mac.ToString("X4") + " - Discarded", 0);
                return false;
            }
            m_ServiceContext.Logger.Debug("MatchMacAddress: Analyzer:" + analyzerName + " Event:" + eventName + "  MAC Address:0x" + macAddress.ToString("X4") + " match Event MAC " + mac.ToString("X4"), 0);

            return true;
           
        }

        /// <summary>
        /// True only when the BDIFFlags text starts with '-'; a missing field gives false.
        /// </summary>
        bool BDIFFlagsIsNegative(string eventJsonData, string analyzerName, string eventName)
        {
            ParseEvent parseEvent = new ParseEvent(m_ServiceContext);
            string BDIFFlags = parseEvent.getEventFilterValue(eventJsonData, "BDIFFlags");
            if (BDIFFlags == "")
            {
                return false;
            }
            if( BDIFFlags[0] == '-')
            {
                return true;
            }
            return false;

        }

        /// <summary>
        /// Parses the field as decimal text, so Convert.ToUInt64 throws on hex or non-numeric
        /// values; an absent field returns 0.
        /// </summary>
        ulong GetMacFromTelemetryEvent(string eventJsonData, string analyzerName, string eventName)
        {
            ParseEvent parseEvent = new ParseEvent(m_ServiceContext);
            string strBTAddress = parseEvent.getEventFilterValue(eventJsonData, "BTDeviceAddress");
            if (strBTAddress == "")
            {
                m_ServiceContext.Logger.Debug("GetMacFromTelemetryEvent:" + analyzerName + ", " + eventName + "  Error: BTDeviceAddress does not exist in " + eventJsonData, 0);
                return 0;
            }

            return Convert.ToUInt64(strBTAddress);
        }
        /// <summary>
        /// Reads 6 bytes of hex from BIP_Data starting at character startIndex*2, because each byte
        /// is two hex characters. An unknown event name makes GetStartMacPosition throw; that is
        /// caught and returns 0. BIP_Data that is too short makes Substring throw, and that is not
        /// caught.
        /// </summary>
        ulong GetMacFromHCIEvent(string eventJsonData, string analyzerName, string eventName)
        {
            ParseEvent parseEvent = new ParseEvent(m_ServiceContext);
            string strBipData;
            ulong macAddress = 0;
            int startIndex;

            try
            {
                startIndex = btEventConfig.GetStartMacPosition(eventName);
            } catch (Exception ex) {
                m_ServiceContext.Logger.Debug("MatchConnectionHandle:" + analyzerName + " Error: macStartPositionDictionary does not contain " + eventName +  " - " + ex, 0);
                return macAddress;
            }

            strBipData = parseEvent.getEventFilterValue(eventJsonData, "BIP_Data");
            if (strBipData == "")
            {
                m_ServiceContext.Logger.Debug("GetMacFromHCIEvent:" + analyzerName + ", " + eventName + "  Error: BIP_Data does not exist in " + eventJsonData, 0);
                return 0;
            }

            byte[] bytes = new byte[6]; // 6 bytes == 12 hex char
            for(int i=0; i< 6; i++)
            {
                string byteValue = strBipData.Substring(startIndex * 2 + i * 2, 2);
                bytes[i] = Convert.ToByte(byteValue, 16);
            }
            byte[] byteData;
            // Two zero bytes bring the array to the 8 bytes BitConverter.ToUInt64 needs. On a
            // little-endian machine the first hex byte becomes the lowest: "112233445566" gives
            // 0x665544332211.
            byte[] pad = new byte[2];

            byteData = bytes.Concat(pad).ToArray();
            macAddress = BitConverter.ToUInt64(byteData, 0);

            return macAddress;
        }

        /// <summary>
        /// Reads 2 bytes of hex at character offset startIndex*2 and combines them in machine byte
        /// order; on little-endian, "0B00" gives handle 0x000B. An unknown offset or missing
        /// BIP_Data returns 0.
        /// </summary>
        UInt16 GetHandleFromHCIEvent(string eventJsonData, string analyzerName, string eventName)
        {
            ParseEvent parseEvent = new ParseEvent(m_ServiceContext);
            string strBipData;
            UInt16 handle = 0;
            int startIndex;
            try
            {
                startIndex = btEventConfig.GetStartHandlePosition(eventName);
            }
            catch (Exception ex)
            {
                m_ServiceContext.Logger.Debug("GetHandleFromHCIEvent:" + analyzerName + " Error: handleStartPositionDictionary does not contain " + eventName + " - " + ex, 0);
                return handle;
            }

            strBipData = parseEvent.getEventFilterValue(eventJsonData, "BIP_Data");
            if (strBipData == "")
            {
                m_ServiceContext.Logger.Debug("GetHandleFromHCIEvent:" + analyzerName + ", " + eventName + "  Error: BIP_Data does not exist in " + eventJsonData, 0);
                return 0;
            }

            byte[] bytes = new byte[2]; // 2 bytes == 4 hex char
            for (int i = 0; i < 2; i++)
            {
                string byteValue = strBipData.Substring(startIndex * 2 + i * 2, 2);
                bytes[i] = Convert.ToByte(byteValue, 16);
            }
            handle = BitConverter.ToUInt16(bytes, 0);

            return handle;
        }

    }
}
