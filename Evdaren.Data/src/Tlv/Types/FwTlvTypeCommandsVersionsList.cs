/*
 * Splits a commands-versions TLV payload into four-byte records, each becoming a CommandVersion of
 * command id, group id, struct version and response struct version in that byte order.
 */
using Evdaren.Data.Tlv.Attributes;
using Evdaren.Data.Tlv.Types.Enum;

namespace Evdaren.Data.Tlv.Types
{
    [FwTlvType(FwTlvTypes.FwTlvTypeCommandsVersionsList)]
    [FwTlvStructType("FW_TLV_COMMAND_VERSIONS_LIST_BODY_S")]
    public class FwTlvTypeCommandsVersionsList : FwTlvTypeBase
    {
        internal FwTlvTypeCommandsVersionsList(byte[] byteArray)
        {
            // Trailing bytes that do not fill a record are ignored: a 10-byte payload gives 10 / 4
            // = 2 entries, read from offsets 0 and 4.
            CommandsVersionList = new CommandVersion[byteArray.Length / 4];
            var index = 0;

            for (int i = 0; i < byteArray.Length-3; i=i+4)
            {
                CommandsVersionList[index] = new CommandVersion(byteArray[i], byteArray[i + 1], byteArray[i + 2], byteArray[i + 3]);
                index++;
            }
        }

        public CommandVersion[] CommandsVersionList { get; }
    }
}
