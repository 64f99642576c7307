using System;
using System.Linq;

namespace LdbgParser.Example
{
    /// <summary>
    /// Example of the LDBG parser (012): decodes a text dump of trace words into a report.
    /// Usage: dotnet run --project examples/LdbgParser -- &lt;Wifi|Mfuart|Auxiliary&gt; &lt;devtrace folder&gt;
    /// &lt;output file&gt; &lt;input file&gt;... [--json]. The sample folder holds an annotated header and a
    /// dump per mode, e.g. "-- Wifi examples/LdbgParser/sample /tmp/ldbg.txt examples/LdbgParser/sample/wifi.txt".
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var json = args.Contains("--json");
            var rest = args.Where(a => a != "--json").ToArray();
            if (rest.Length < 4)
            {
                Console.WriteLine("usage: LdbgParser.Example <Wifi|Mfuart|Auxiliary> <devtrace folder> <output file> <input file>... [--json]");
                return 1;
            }

            var config = new ContextConfiguration
            {
                ParsingMode = rest[0], DevtracePath = rest[1], OutputFile = rest[2], InputFiles = rest.Skip(3).ToArray()
            };
            var parser = new LdbgParserImp();
            var result = json ? parser.RunJson(config) : parser.Run(config);

            Console.WriteLine($"Successful: {result.IsSuccessful} {result.Message} {result.Exception?.Message}");
            Console.WriteLine($"Output: {config.OutputFile}");
            Console.WriteLine($"Valid samples: {result.ValidSamples}, invalid samples: {result.InvalidSamples}");
            Console.Write(result.GetStats());
            return result.IsSuccessful ? 0 : 2;
        }
    }
}
