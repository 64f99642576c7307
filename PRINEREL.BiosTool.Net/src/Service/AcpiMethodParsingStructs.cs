/*
 * Decodes ACPI method argument headers from raw bytes in machine byte order: a 2-byte type and a
 * 2-byte data length, followed by either a 4-byte integer or the remaining package bytes.
 */
using System;
using System.Linq;
using T=PRINEREL.BiosTool.Net.Extensions.PRINERELBiosToolExtensions;

namespace PRINEREL.BiosTool.Net.Service
{
    internal struct AcpiMethodArgumentInteger
    {
        internal ushort type { get; }
        internal ushort datalength { get; }
        internal uint argument { get; }
        internal AcpiMethodArgumentInteger(byte[] argumentData)
        {
            type = BitConverter.ToUInt16(argumentData, 0);
            datalength = BitConverter.ToUInt16(argumentData, 2);
            argument = BitConverter.ToUInt32(argumentData, 4);
        }
    }

    internal struct AcpiMethodArgumentPackage
    {
        internal ushort type { get; }
        internal ushort dataLength { get; }
        internal byte[] data { get; }
        internal AcpiMethodArgumentPackage(byte[] argumentData)
        {
            type = BitConverter.ToUInt16(argumentData, 0);
            dataLength = BitConverter.ToUInt16(argumentData, 2);
            // Copies every byte after the 4-byte header, so data can be longer than dataLength
            // when more packages follow.
            data = argumentData.Skip(4).ToArray();
        }
    }
}
