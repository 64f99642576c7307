using System;
using System.Collections.Generic;
using System.IO;
using ValvoTix.TraceParser.Net.Api.Service.Data.Top;
using ValvoTix.TraceParser.Net.Api.Service.Data.WiFi;
using ValvoTix.TraceParser.Net.Imp.Factory;
using ValvoTix.TraceParser.Net.Imp.Service.NPK;

namespace TraceParser.Example
{
    /// <summary>
    /// Example of the trace parser (024) over the native ParserService library (stand-in:
    /// stubs/ParserService, on LD_LIBRARY_PATH). Parses a WiFi or Top trace file into text files
    /// beside it, or converts an NPK file.
    /// Usage: dotnet run --project examples/TraceParser -- wifi|top &lt;trace file&gt; &lt;dev-trace file&gt;
    ///        dotnet run --project examples/TraceParser -- npk &lt;NPK file&gt; &lt;raw output file&gt;
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.WriteLine("usage: TraceParser.Example wifi|top <trace file> <dev-trace file> | npk <NPK file> <raw output file>");
                return 1;
            }

            if (args[0] == "npk")
            {
                var converted = new NPKTraceParserService().Parse(args[1], args[2]);
                Console.WriteLine(converted ? $"Converted into {args[2]}" : "Conversion failed");
                return converted ? 0 : 2;
            }

            var traceFile = new FileInfo(args[1]);
            var devTraceFile = new FileInfo(args[2]);
            var factory = TraceParserServiceFactory.CreateNew();
            IEnumerable<FileInfo> files = args[0] == "top"
                ? factory.GetTopTraceParserService().ParseDataToFiles(new TopFileTraceData { TraceFilePath = traceFile, DevTraceFilePath = devTraceFile, RegisterFilesDirectory = devTraceFile.Directory })
                : factory.GetWiFiTraceParserService().ParseDataToFiles(new WiFiFileTraceData { TraceFilePath = traceFile, DevTraceFilePath = devTraceFile, RegisterFilesDirectory = devTraceFile.Directory });
            foreach (var file in files)
            {
                Console.WriteLine($"{file.FullName}:");
                Console.WriteLine(File.ReadAllText(file.FullName));
            }

            return 0;
        }
    }
}
