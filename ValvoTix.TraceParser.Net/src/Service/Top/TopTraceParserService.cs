/*
 * Binds the shared trace parsing pipeline to the Top component's exports in the ParserService
 * library. Plain text and structured debug packet extraction go through those exports. JSON output
 * and text with OS system time both throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.Json.Nodes;
using ValvoTix.TraceParser.Net.Api.Packet.DebugPackets;
using ValvoTix.TraceParser.Net.Api.Service.Data.Top;
using ValvoTix.TraceParser.Net.Api.Service.Top;
using ValvoTix.TraceParser.Net.Imp.Cli;
using ValvoTix.TraceParser.Net.Imp.Formatter;
using ValvoTix.TraceParser.Net.Imp.Native.Context;
using ValvoTix.TraceParser.Net.Imp.Service.Base;
using ValvoTix.TraceParser.Net.Imp.Service.Context;
using ValvoTix.TraceParser.Net.Imp.Service.Packets;

namespace ValvoTix.TraceParser.Net.Imp.Service.Top
{
    class TopTraceParserService : TraceParserService<TopBinaryTraceData, TopFileTraceData>, ITopTraceParserService
    {
        #region DLLImports

        /// <summary>
        /// No EntryPoint is set, so the method name itself is the export symbol looked up, and
        /// renaming a method changes which symbol is bound. The Cdecl convention must match the
        /// exports.
        /// </summary>
        [DllImport("ParserService", CallingConvention = CallingConvention.Cdecl)]
        private extern static PacketsContext GetTopDebugPacketsFromYoyo(ParsingContext topParsingContext);

        [DllImport("ParserService", CallingConvention = CallingConvention.Cdecl)]
        private extern static PacketsTextContext GetTopDebugPacketsTextFromYoyo(ParsingContext topParsingContext);

        [DllImport("ParserService", CallingConvention = CallingConvention.Cdecl)]
        private extern static void DisposeTopPacketsTextContext(PacketsTextContext packetsTextContext);

        [DllImport("ParserService", CallingConvention = CallingConvention.Cdecl)]
        private extern static void DisposeTopTopPacketsContext(PacketsContext packetsContext);

        #endregion

        /// <summary>
        /// Default wiring; the second constructor passes substitutes straight to the base class.
        /// </summary>
        internal TopTraceParserService() : this(new DebugPacketExtractor(), new ParsingContextProvider(), UpCli.CreateNew())
        {
        }

        internal TopTraceParserService(IDebugPacketExtractor debugPacketExtractor, IParsingContextProvider parsingContextProvider, IUpCli upCli) : base(debugPacketExtractor, parsingContextProvider, upCli)
        {
        }

        /// <inheritdoc />
        public override IEnumerable<IDictionary<string, JsonValue>> GetJsonPacketData(TopBinaryTraceData traceBinaryData, Filters filters)
        {
            // Callers needing JSON output get an exception for this component.
            throw new NotSupportedException();
        }

        protected override PacketsTextContext GetDebugPacketsTextFromYoyo(ParsingContext parsingContext) => GetTopDebugPacketsTextFromYoyo(parsingContext);
        protected override PacketsTextContext GetDebugPacketsTextFromYoyoWithOsSystime(ParsingContext parsingContext, float utcOffset)
        {
            // GetTextPacketDataWithOsSystime therefore throws for this component; the base class
            // frees the parsing context it allocated.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Each Get export is paired with its own Dispose export, which the base class calls after
        /// copying the result.
        /// </summary>
        protected override void DisposePacketsTextContext(PacketsTextContext packetsTextContext) => DisposeTopPacketsTextContext(packetsTextContext);
        protected override PacketsContext GetDebugPacketsFromYoyo(ParsingContext parsingContext) => GetTopDebugPacketsFromYoyo(parsingContext);
        protected override void DisposePacketsContext(PacketsContext packetsContext) => DisposeTopTopPacketsContext(packetsContext);
    }
}
