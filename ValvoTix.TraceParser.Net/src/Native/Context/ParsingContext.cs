using System;
using System.Runtime.InteropServices;

namespace ValvoTix.TraceParser.Net.Imp.Native.Context
{
    /// <summary>
    /// Passed by value to the native parser: the ByteArray block holding the trace bytes and the
    /// paths of the dev-trace files (null where not given).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct ParsingContext
    {
        /// <summary>
        /// Points to a native ByteArray; freed and zeroed by FreeParsingContext.
        /// </summary>
        internal IntPtr ByteArray;

        internal readonly string DevTraceFilePath;

        internal readonly string RegisterFilesDirectory;

        internal readonly string StringsFilePath;

        internal readonly string MemoryLayoutFilePath;

        internal ParsingContext(IntPtr byteArray, string devTraceFilePath, string registerFilesDirectory, string stringsFilePath, string memoryLayoutFilePath)
        {
            ByteArray = byteArray;
            DevTraceFilePath = devTraceFilePath;
            RegisterFilesDirectory = registerFilesDirectory;
            StringsFilePath = stringsFilePath;
            MemoryLayoutFilePath = memoryLayoutFilePath;
        }
    }
}
