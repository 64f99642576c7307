/*
 * Reply to a debug memory host command: access status, length and data buffer.
 */
namespace WiFi.Core.Imp.Service.Memory.Data
{
    internal class DebugRdWrResponseStruct
    {
        internal MemoryAccessStatus Status { get; set; }
        internal uint Length { get; set; }
        internal byte[] Data { get; set; }
    }
}
