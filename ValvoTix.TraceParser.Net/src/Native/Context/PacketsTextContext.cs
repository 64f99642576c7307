using System;
using System.Runtime.InteropServices;

namespace ValvoTix.TraceParser.Net.Imp.Native.Context
{
    /// <summary>
    /// Returned by the native text parse; PacketsTextList points to a DebugPacketsTextList owned by
    /// the library until the context is disposed.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct PacketsTextContext
    {
        internal IntPtr PacketsTextList;
    }
}
