using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;
using ValvoTix.TraceParser.Net.Api.Packet.DebugPackets;
using ValvoTix.TraceParser.Net.Api.Packet.TextPacket;
using ValvoTix.TraceParser.Net.Api.Service.Data;

namespace ValvoTix.TraceParser.Net.Api.Service
{
    public interface ITraceParserService<TTraceBinaryDataType, TTraceFileDataType>
        where TTraceBinaryDataType : ITraceBinaryData
        where TTraceFileDataType : ITraceFileData
    {
        /// <summary>
        /// The parsed packets as text lines, one entry per output name.
        /// </summary>
        IEnumerable<TextPacketData> GetTextPacketData(TTraceBinaryDataType traceBinaryData);

        /// <summary>
        /// As GetTextPacketData, with the timestamps shown as OS time at the given UTC offset (hours).
        /// </summary>
        IEnumerable<TextPacketData> GetTextPacketDataWithOsSystime(TTraceBinaryDataType traceBinaryData, float utcOffset);

        /// <summary>
        /// The parsed packets as objects (packet, header, fields, subfields).
        /// </summary>
        IEnumerable<IDebugPackets> GetDebugPacketData(TTraceBinaryDataType traceBinaryData);

        /// <summary>
        /// One dictionary of JSON values per packet that passes the filters.
        /// </summary>
        IEnumerable<IDictionary<string, JsonValue>> GetJsonPacketData(TTraceBinaryDataType traceBinaryData, Filters filters);

        /// <summary>
        /// Parses the trace file and writes the text lines into files, which are returned.
        /// </summary>
        IEnumerable<FileInfo> ParseDataToFiles(TTraceFileDataType traceData);
    }
}
