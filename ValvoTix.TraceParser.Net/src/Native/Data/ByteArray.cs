using System;
using System.Runtime.InteropServices;

namespace ValvoTix.TraceParser.Net.Imp.Native.Data
{
    /// <summary>
    /// Sequential layout: a 64-bit size followed by a pointer to that many bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct ByteArray
    {
        internal ulong ByteArraySize;

        internal IntPtr Data;
    }
}
