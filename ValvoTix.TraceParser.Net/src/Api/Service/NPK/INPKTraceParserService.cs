namespace ValvoTix.TraceParser.Net.Api.Service.NPK
{
    public interface INPKTraceParserService
    {
        /// <summary>
        /// Converts the NPK input file into raw data written to the output file; false when it fails.
        /// </summary>
        bool Parse(string inputFile, string outputFile);
    }
}
