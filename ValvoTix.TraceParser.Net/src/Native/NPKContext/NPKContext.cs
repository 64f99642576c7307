using System.Runtime.InteropServices;

namespace ValvoTix.TraceParser.Net.Imp.Native.NPKContext
{
    /// <summary>
    /// Two UTF-16 path pointers in this order. The native side reads them by position.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct NPKContext
    {
        internal readonly string InputFile;

        internal readonly string OutputFile;

        internal NPKContext(string inputFile, string outputFile)
        {
            InputFile = inputFile;
            OutputFile = outputFile;
        }
    }
}
