/*
 * Holds one four-byte record unpacked by the commands-versions list parser; the internal
 * constructor keeps creation inside this assembly, and every value is read-only afterwards.
 */
namespace Evdaren.Data.Tlv.Types
{
    public class CommandVersion
    {
        internal CommandVersion(byte cmdId, byte groupId, byte structVer, byte rspStructVer)
        {
            CmdId = cmdId;
            GroupId = groupId;
            StructVer = structVer;
            RspStructVer = rspStructVer;
        }

        public byte CmdId { get; }
        public byte GroupId { get; }
        public byte StructVer { get; }
        public byte RspStructVer { get; }
    }
}
