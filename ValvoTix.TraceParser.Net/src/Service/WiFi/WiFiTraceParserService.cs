/*
 * Binds the shared trace parsing pipeline to the WiFi component's exports in the ParserService
 * library, including the variant that takes a UTC offset. GetJsonPacketData first obtains the
 * managed debug packets through the base class. It then passes them to EventDictionaryFormatter
 * together with the caller's filters.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.Json.Nodes;
using ValvoTix.TraceParser.Net.Api.Packet.DebugPackets;
using ValvoTix.TraceParser.Net.Api.Packet.TextPacket;
using ValvoTix.TraceParser.Net.Api.Service.Data.WiFi;
using ValvoTix.TraceParser.Net.Api.Service.WiFi;
using ValvoTix.TraceParser.Net.Imp.Cli;
using ValvoTix.TraceParser.Net.Imp.Formatter;
using ValvoTix.TraceParser.Net.Imp.Formatter.EventDictionary;
using ValvoTix.TraceParser.Net.Imp.Native.Context;
using ValvoTix.TraceParser.Net.Imp.Service.Base;
using ValvoTix.TraceParser.Net.Imp.Service.Context;
using ValvoTix.TraceParser.Net.Imp.Service.Packets;

namespace ValvoTix.TraceParser.Net.Imp.Service.WiFi
{
    class WiFiTraceParserService : TraceParserService<WiFiBinaryTraceData, WiFiFileTraceData>, IWiFiTraceParserService
    {
        #region DLLImports

        /// <summary>
        /// No EntryPoint is set, so each method name must match an export in ParserService exactly.
        /// All imports use the Cdecl convention.
        /// </summary>
        [DllImport("ParserService", CallingConvention = CallingConvention.Cdecl)]
        private extern static PacketsContext GetWifiDebugPacketsFromYoyo(ParsingContext wifiParsingContext);

        /// <summary>
        /// The UTC offset is passed to the native side as a float.
        /// </summary>
        [DllImport("ParserService", CallingConvention = CallingConvention.Cdecl)]
        private extern static PacketsTextContext GetWifiDebugPacketsTextFromYoyoWithOsSystime(ParsingContext wifiParsingContext, float utcOffset);

        [DllImport("ParserService", CallingConvention = CallingConvention.Cdecl)]
        private extern static PacketsTextContext GetWifiDebugPacketsTextFromYoyo(ParsingContext wifiParsingContext);

        [DllImport("ParserService", CallingConvention = CallingConvention.Cdecl)]
        private extern static void DisposeWifiPacketsTextContext(PacketsTextContext packetsTextContext);

        [DllImport("ParserService", CallingConvention = CallingConvention.Cdecl)]
        private extern static void DisposeWifiPacketsContext(PacketsContext packetsContext);

        #endregion

        /// <summary>
        /// Default wiring; the second constructor passes substitutes straight to the base class.
        /// </summary>
        internal WiFiTraceParserService() : this(new DebugPacketExtractor(), new ParsingContextProvider(), UpCli.CreateNew())
        {
        }

        internal WiFiTraceParserService(IDebugPacketExtractor debugPacketExtractor, IParsingContextProvider parsingContextProvider, IUpCli upCli) : base(debugPacketExtractor, parsingContextProvider, upCli)
        {
        }

        /// <inheritdoc />
        public override IEnumerable<IDictionary<string, JsonValue>> GetJsonPacketData(WiFiBinaryTraceData traceBinaryData, Filters filters)
        {
            // By the time this returns, the native parsing and packet contexts have been freed and
            // only managed copies remain.
            var debugEvents = GetDebugPacketData(traceBinaryData);
            // The filters are handed to the formatter, which decides which packets and values
            // appear in the output.
            var formatter = new EventDictionaryFormatter(filters);
            return formatter.FormatDebugPackets(debugEvents);
        }

        /// <summary>
        /// Each hook forwards to its matching WiFi export; the base class decides when to call each
        /// Get and Dispose pair.
        /// </summary>
        protected override PacketsTextContext GetDebugPacketsTextFromYoyo(ParsingContext parsingContext) => GetWifiDebugPacketsTextFromYoyo(parsingContext);
        protected override PacketsTextContext GetDebugPacketsTextFromYoyoWithOsSystime(ParsingContext parsingContext, float utcOffset) => GetWifiDebugPacketsTextFromYoyoWithOsSystime(parsingContext, utcOffset);       
        protected override void DisposePacketsTextContext(PacketsTextContext packetsTextContext) => DisposeWifiPacketsTextContext(packetsTextContext);
        protected override PacketsContext GetDebugPacketsFromYoyo(ParsingContext parsingContext) => GetWifiDebugPacketsFromYoyo(parsingContext);
        protected override void DisposePacketsContext(PacketsContext packetsContext) => DisposeWifiPacketsContext(packetsContext);
    }
}
