/*
 * Shared read pipeline for component trace parsers. Each read method first builds a native parsing
 * context from the trace bytes. It then calls a subclass-bound native export and copies the
 * returned native list into managed objects through the packet extractor. It releases the native
 * result and frees the parsing context in a finally block. Subclasses only bind the abstract hooks
 * to their own exports, while file parsing skips this path and goes straight to the CLI wrapper.
 */
using System.Collections.Generic;
using System.Linq;
using ValvoTix.TraceParser.Net.Api.Packet.DebugPackets;
using ValvoTix.TraceParser.Net.Api.Packet.TextPacket;
using ValvoTix.TraceParser.Net.Api.Service;
using ValvoTix.TraceParser.Net.Api.Service.Data;
using ValvoTix.TraceParser.Net.Imp.Cli;
using ValvoTix.TraceParser.Net.Imp.Formatter;
using ValvoTix.TraceParser.Net.Imp.Native.Context;
using ValvoTix.TraceParser.Net.Imp.Service.Context;
using ValvoTix.TraceParser.Net.Imp.Service.Packets;
using FileInfo = System.IO.FileInfo;

namespace ValvoTix.TraceParser.Net.Imp.Service.Base
{
    abstract class TraceParserService<TTraceBinaryDataType, TTraceFileDataType> : ITraceParserService<TTraceBinaryDataType, TTraceFileDataType>
        where TTraceBinaryDataType : ITraceBinaryData
        where TTraceFileDataType : ITraceFileData
    {
        /// <summary>
        /// Owns the allocation and release of the unmanaged memory behind each ParsingContext.
        /// </summary>
        private readonly IParsingContextProvider m_ParsingContextProvider;
        /// <summary>
        /// Turns raw native result pointers into managed packet objects.
        /// </summary>
        private readonly IDebugPacketExtractor m_DebugPacketExtractor;
        private readonly IUpCli m_UpCli;
        
        /// <inheritdoc />
        public abstract IEnumerable<IDictionary<string, System.Text.Json.Nodes.JsonValue>> GetJsonPacketData(TTraceBinaryDataType traceBinaryData, Filters filters);

        /// <summary>
        /// Native hooks that subclasses bind. Each result from a Get hook must go to the matching
        /// Dispose hook once its list has been copied.
        /// </summary>
        protected abstract PacketsTextContext GetDebugPacketsTextFromYoyo(ParsingContext parsingContext);
        protected abstract PacketsTextContext GetDebugPacketsTextFromYoyoWithOsSystime(ParsingContext parsingContext, float utcOffset);
        protected abstract void DisposePacketsTextContext(PacketsTextContext packetsTextContext);

        protected abstract PacketsContext GetDebugPacketsFromYoyo(ParsingContext parsingContext);
        protected abstract void DisposePacketsContext(PacketsContext packetsContext);

        /// <summary>
        /// Default wiring with the concrete implementations; the other constructor lets callers
        /// substitute any of the three collaborators.
        /// </summary>
        internal TraceParserService() : this(new DebugPacketExtractor(), new ParsingContextProvider(), UpCli.CreateNew())
        {
        }

        internal TraceParserService(IDebugPacketExtractor debugPacketExtractor, IParsingContextProvider parsingContextProvider, IUpCli upCli)
        {
            m_DebugPacketExtractor = debugPacketExtractor;
            m_ParsingContextProvider = parsingContextProvider;
            m_UpCli = upCli;
        }

        public IEnumerable<TextPacketData> GetTextPacketData(TTraceBinaryDataType traceBinaryData)
        {   
            // Allocates unmanaged memory that stays owned by this method until the finally block
            // releases it.
            m_ParsingContextProvider.GetParsingContext(traceBinaryData, out var parserOpaqueDataStruct);
            try
            {
                var packetsTextContext = GetDebugPacketsTextFromYoyo(parserOpaqueDataStruct.parsingContext);
                var packetList = packetsTextContext.PacketsTextList;
                // The extractor copies every string into managed memory, so disposing the native
                // context on the next line leaves the returned data intact.
                var textPackets = m_DebugPacketExtractor.GetTextPacketData(ref packetList);            
                DisposePacketsTextContext(packetsTextContext);
                // Drops entries whose string list is empty. The filter runs over an already built
                // list, so it does not touch native memory later.
                return textPackets.Where(textData => textData.Data.Any());
            }
            finally
            {
                // Also freed when the native call throws.
                m_ParsingContextProvider.FreeParsingContext(ref parserOpaqueDataStruct);
            }

        }
        
        /// <summary>
        /// Same sequence as GetTextPacketData, except that the UTC offset is forwarded to the
        /// native export.
        /// </summary>
        public IEnumerable<TextPacketData> GetTextPacketDataWithOsSystime(TTraceBinaryDataType traceBinaryData, float utcOffset)
        {
            m_ParsingContextProvider.GetParsingContext(traceBinaryData, out var parserOpaqueDataStruct);
            try
            {
                // Subclasses that do not support this export throw here; the finally block still
                // frees the parsing context.
                var packetsTextContext = GetDebugPacketsTextFromYoyoWithOsSystime(parserOpaqueDataStruct.parsingContext, utcOffset);
                var packetList = packetsTextContext.PacketsTextList;
                var textPackets = m_DebugPacketExtractor.GetTextPacketData(ref packetList);
                DisposePacketsTextContext(packetsTextContext);
                return textPackets.Where(textData => textData.Data.Any());
            }
            finally
            {
                m_ParsingContextProvider.FreeParsingContext(ref parserOpaqueDataStruct);
            }
        }

        /// <inheritdoc />
        public IEnumerable<IDebugPackets> GetDebugPacketData(TTraceBinaryDataType traceBinaryData)
        {
            m_ParsingContextProvider.GetParsingContext(traceBinaryData, out var parserOpaqueDataStruct);
            try
            {
                var packetsContext = GetDebugPacketsFromYoyo(parserOpaqueDataStruct.parsingContext);
                var packetList = packetsContext.PacketsTextList;
                // Returns a fully managed tree, so releasing the native packets context afterwards
                // does not affect it.
                var debugEvents = m_DebugPacketExtractor.GetPacketData(ref packetList);
                DisposePacketsContext(packetsContext);
                return debugEvents;
            }
            finally
            {
                m_ParsingContextProvider.FreeParsingContext(ref parserOpaqueDataStruct);
            }
        }

        /// <inheritdoc />
        public IEnumerable<FileInfo> ParseDataToFiles(TTraceFileDataType traceData) => m_UpCli.ParseDataToFile(traceData);
    }
}
