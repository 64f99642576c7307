using System;
using System.Collections.Generic;
using System.IO;
using ValvoTix.TraceParser.Net.Api.Packet.TextPacket;
using ValvoTix.TraceParser.Net.Api.Service.Data;
using ValvoTix.TraceParser.Net.Api.Service.Data.Top;
using ValvoTix.TraceParser.Net.Api.Service.Data.WiFi;
using ValvoTix.TraceParser.Net.Imp.Service.Top;
using ValvoTix.TraceParser.Net.Imp.Service.WiFi;

namespace ValvoTix.TraceParser.Net.Imp.Cli
{
    /// <summary>
    /// File front end of the parser: reads the trace file, parses it as text with the service of
    /// its kind and writes "&lt;trace name&gt;_&lt;output name&gt;.txt" files into the output folder
    /// (the trace file's folder when none is given).
    /// </summary>
    internal class UpCli : IUpCli
    {
        /// <summary>
        /// This is the only way to get an instance, because the constructor is private.
        /// </summary>
        internal static IUpCli CreateNew()
        {
            return new UpCli();
        }

        private UpCli()
        {
        }

        public IEnumerable<FileInfo> ParseDataToFile(ITraceFileData traceData)
        {
            // The whole trace file is read into memory before parsing, and the bytes go to the
            // service as YoyoData.
            var yoyoData = File.ReadAllBytes(traceData.TraceFilePath.FullName);
            // The service is chosen by the runtime type of traceData. Any other ITraceFileData
            // kind throws NotSupportedException before anything is written.
            IEnumerable<TextPacketData> textPackets = traceData switch
            {
                WiFiFileTraceData => new WiFiTraceParserService().GetTextPacketData(new WiFiBinaryTraceData
                {
                    YoyoData = yoyoData,
                    DevTraceFilePath = traceData.DevTraceFilePath,
                    RegisterFilesDirectory = traceData.RegisterFilesDirectory,
                    StringsFilePath = traceData.StringsFilePath,
                    MemoryLayoutFilePath = traceData.MemoryLayoutFilePath
                }),
                TopFileTraceData => new TopTraceParserService().GetTextPacketData(new TopBinaryTraceData
                {
                    YoyoData = yoyoData,
                    DevTraceFilePath = traceData.DevTraceFilePath,
                    RegisterFilesDirectory = traceData.RegisterFilesDirectory,
                    StringsFilePath = traceData.StringsFilePath,
                    MemoryLayoutFilePath = traceData.MemoryLayoutFilePath
                }),
                _ => throw new NotSupportedException(traceData.GetType().Name)
            };

            var outputDirectory = traceData.OutputDirectory ?? traceData.TraceFilePath.Directory;
            // Create also succeeds when the folder already exists, so repeated runs reuse it.
            outputDirectory.Create();
            var traceName = Path.GetFileNameWithoutExtension(traceData.TraceFilePath.Name);
            var files = new List<FileInfo>();
            foreach (var textPacket in textPackets)
            {
                // Any extension in the output name is dropped. For example, trace "run1.bin" with
                // output "events.log" gives "run1_events.txt". An existing file with that name is
                // overwritten.
                var file = new FileInfo(Path.Combine(outputDirectory.FullName, traceName + "_" + Path.GetFileNameWithoutExtension(textPacket.Name) + ".txt"));
                File.WriteAllLines(file.FullName, textPacket.Data);
                files.Add(file);
            }

            return files;
        }
    }
}
