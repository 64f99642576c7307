/*
 * Raw mode values for packet headers; Master and Slave implicitly take 1 and 2.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace ValvoTix.TraceParser.Net.Imp.Native.Packet.Enums
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [ComVisible(true)]
    public enum RawModeTypesEnum
    {
        None = 0,

        Master,

        Slave,
    }
}
