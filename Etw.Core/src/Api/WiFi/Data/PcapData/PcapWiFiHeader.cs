/*
 * Holds the fields of a pcap file global header in that header's order, using the default
 * sequential struct layout.
 */
namespace Etw.Core.Api.WiFi.Data.PcapData
{
    public struct PcapWiFiHeader
    {
        public uint MagicNumber;   
        public ushort VersionMajor;   
        public ushort VersionMinor;    
        public int ThisZone;    
        public int SigFigs;    
        public int Snaplen;    
        public uint Network;  
    };
}
