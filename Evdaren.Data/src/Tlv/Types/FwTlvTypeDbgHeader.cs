/*
 * Holds the two header words every debug TLV starts with, set by the debug base constructor.
 */
namespace Evdaren.Data.Tlv.Types
{
    public class FwTlvTypeDbgHeader
    {
        public uint TlvDataVersion { get; internal set; }
        public uint Domain { get; internal set; }
    }
}
