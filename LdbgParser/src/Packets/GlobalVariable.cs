/*
 * Holds a global variable's name with its low and high addresses.
 */
using LdbgParser.Printers;
using LdbgParser.Packets;

namespace LdbgParser.Packets
{
    class GlobalVariable
    {
        internal uint LowAddress;
        internal uint HighAddress;
        internal string Name;

    }
}
