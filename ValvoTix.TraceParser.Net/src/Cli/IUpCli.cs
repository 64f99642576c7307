using System.Collections.Generic;
using System.IO;
using ValvoTix.TraceParser.Net.Api.Service.Data;

namespace ValvoTix.TraceParser.Net.Imp.Cli
{
    internal interface IUpCli
    {
        /// <summary>
        /// Parses the trace file and writes one text file per output name; returns the files written.
        /// </summary>
        IEnumerable<FileInfo> ParseDataToFile(ITraceFileData traceData);
    }
}
