using System;
using System.Runtime.InteropServices;

namespace ValvoTix.TraceParser.Net.Imp.Native.Context
{
    /// <summary>
    /// Returned by the native packet parse; PacketsTextList points to a DebugPacketsList owned by
    /// the library until the context is disposed.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct PacketsContext
    {
        internal IntPtr PacketsTextList;
    }
}
