/*
 * Converts an NPK input file into an output file by passing both paths to the native
 * ParseNpkGetRawData export, and reports its boolean result.
 */
using System.Runtime.InteropServices;
using ValvoTix.TraceParser.Net.Api.Service.NPK;
using ValvoTix.TraceParser.Net.Imp.Native.NPKContext;

namespace ValvoTix.TraceParser.Net.Imp.Service.NPK
{
    public class NPKTraceParserService : INPKTraceParserService
    {
        #region DLLImports
        
        /// <summary>
        /// The C# name Parse is bound to the differently named export through EntryPoint.
        /// </summary>
        [DllImport("ParserService", EntryPoint = "ParseNpkGetRawData")]
        private extern static bool Parse(NPKContext npkContext);

        #endregion
        
        private static bool ParseFile(NPKContext npkContext)
        {
            // Return value
            return Parse(npkContext);
        }

        /// <inheritdoc />
        public bool Parse(string inputFile, string outputFile)
        {
            // Because the argument is an NPKContext, Parse here resolves to the extern overload
            // rather than to this method.
            NPKContext npkContext = new NPKContext(inputFile, outputFile);
            
            // Return value
            return Parse(npkContext);
        }
    }
}
