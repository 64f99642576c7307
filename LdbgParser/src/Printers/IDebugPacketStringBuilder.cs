/*
 * Formats one packet as text from print info; the auxiliary packets choose their builder in their
 * constructors.
 */
namespace LdbgParser.Printers
{
    public interface IDebugPacketStringBuilder
    {
        string GetDebugPacketString(PacketStringBuilderInfo printInfo);
    }
}
