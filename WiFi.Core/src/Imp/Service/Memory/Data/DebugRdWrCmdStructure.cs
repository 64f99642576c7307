/*
 * Request body for a debug memory read or write host command; Length counts dwords, Data holds
 * bytes.
 */
namespace WiFi.Core.Imp.Service.Memory.Data
{
    internal class DebugRdWrCmdStructure
    {
        public ushort CmdOperation { get; set; }
        public ushort LmacId { get; set; }
        public uint Address { get; set; }
        public uint Length { get; set; }
        public byte[] Data { get; set; }
    }
}
