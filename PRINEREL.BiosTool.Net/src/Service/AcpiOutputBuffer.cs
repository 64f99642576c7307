/*
 * Splits an ACPI evaluation output buffer into a 12-byte header and a copy of the remaining
 * package bytes; the header holds signature, total length and package count, each a uint in
 * machine byte order, and input shorter than 12 bytes makes BitConverter throw.
 */
using System;
using System.Linq;
using T=PRINEREL.BiosTool.Net.Extensions.PRINERELBiosToolExtensions;

namespace PRINEREL.BiosTool.Net.Service
{
    internal struct AcpiOutputBuffer
    {
        internal uint signature { get; }
        internal uint length { get; } // Entire packages buffer length in bytes
        internal uint count { get; } // Count of packages in the buffer
        internal byte[] data { get; }
        internal AcpiOutputBuffer(byte[] tableData)
        {
            signature = BitConverter.ToUInt32(tableData, 0);
            length = BitConverter.ToUInt32(tableData, 4);
            count = BitConverter.ToUInt32(tableData, 8);
            data = tableData.Skip(12).ToArray();
        }
    }
}
