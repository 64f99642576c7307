/*
 * Returns the debug string stored for a given address.
 */
namespace LdbgParser.Parsers.DebugPrints
{
    internal interface IDebugStringTable
    {
        string GetDebugString(uint address);
    }
}
