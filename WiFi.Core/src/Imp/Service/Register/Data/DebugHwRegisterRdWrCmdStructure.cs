/*
 * Holds the fields of a debug hardware register read/write host command and the status, length and
 * bytes returned for it; the command's Length is fixed at 1 and cannot be set.
 */
using WiFi.Core.Imp.Service.Data.Command;

namespace WiFi.Core.Imp.Service.Register.Data
{
    internal class DebugHwRegisterRdWrCmdStructure
    {
        public ushort CmdOperation { get; set; }

        public uint Length { get; } = 1;

        public LmacId LmacId { get; set; }

        public HwBlockTypes BlockType { get; set; }

        public uint Address { get; set; }

        public byte[] Data { get; set; }
    }

    internal class DebugHwRegisterRdWrResponseStruct
    {
        internal RegisterAccessStatus Status { get; set; }
        internal uint Length { get; set; }
        internal byte[] Data { get; set; }
    }
}
