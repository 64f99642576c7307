/*
 * Constants for debug-and-test host commands: the command group value, the command ids for LMAC,
 * UMAC and register read/write, and two LMAC register identifiers.
 */
namespace WiFi.Core.Imp.Service.Data.Command
{
    internal class LmacDataDefines
    {
        internal const uint LmacOneRegisterIdentifier = 0xA00000;
        internal const uint LmacTwoRegisterIdentifier = 0xB00000;
    }

    internal class DebugHostCommandData
    {
        internal const uint CmdGroupDebugAndTest = 0x0F;
        internal const uint GrpDebugAndTestLmacRdWrCmdId = 0x00;
        internal const uint GrpDebugAndTestUmacRdWrCmdId = 0x01;
        internal const uint GrpDebugAndTestRegRdWrCmdId = 0x09;
    }
}
