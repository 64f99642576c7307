namespace LdbgParser.Packets.Wifi.WifiPackets
{
    /// <summary>
    /// Debug-packet decoded from the Wifi (LARC/LMAC/UMAC) trace.
    /// </summary>
    public interface IWifiDebugPacket : IDebugPacket
    {
    }
}
