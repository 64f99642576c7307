/*
 * Keeps at most one instance of each parser kind, created on demand by AddParser from a type name.
 * Usniffer-style parsers are built from a main header file, an optional debug-strings file, an
 * optional trm strings file and optional extra include files, then stored in a dictionary keyed by
 * type name; the peripheral register map and the signal analyzer names map live in their own
 * properties. The getters return null for any kind that was never added, and unknown type names
 * are ignored.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using LdbgParser.Packets;
using LdbgParser.Packets.Wifi.WifiPackets;
using Newtonsoft.Json.Linq;
using Types.Extensions.String;

namespace LdbgParser.Parsers
{
    public class WifiParser : IParser
    {
        /// <summary>
        /// Holds only the usniffer-style parsers, keyed by the same type names that AddParser
        /// accepts.
        /// </summary>
        public Dictionary<string, USnifferEventParser> UsnifferParsersDict;

        private SignalAnalyzerNamesMap signalAnalyzerNamesMap { get; set; }
        public PeriphRegistersMap PeriphParser { get; set; }

        public WifiParser()
        {
            UsnifferParsersDict = new Dictionary<string, USnifferEventParser>();
        }

        /// <summary>
        /// The two non-usniffer kinds are checked by their own properties; every other name is
        /// looked up in the dictionary.
        /// </summary>
        private bool Exists(string parserType)
        {
            if (parserType == "PeriphDebugParser")
            {
                return PeriphParser != null;
            }
            if (parserType == "SignalAnalyzerNamesMap")
            {
                return signalAnalyzerNamesMap != null;
            }
            return UsnifferParsersDict.ContainsKey(parserType);
        }

        /// <summary>
        /// The Exists check makes repeated calls with the same type a no-op, so an existing parser
        /// is never rebuilt.
        /// </summary>
        public void AddParser(string parserType, ContextConfiguration config)
        {
            if (Exists(parserType)) return;
            switch (parserType)
            {
                // Only this kind passes an extra include file.
                case "UsnifferDebugParser":
                    CreateUsnifferParser(
                        parserType,
                        "usniffer_larc.h",
                        "ucode_dbg_string.hex",
                        config,
                        null,
                        new[] {"sub_usniffer_phy.h"});
                    break;
                case "UmacUsnifferDebugParser":
                    CreateUsnifferParser(
                        parserType,
                        "usniffer_umac.h",
                        "umac_dbg_string.hex",
                        config,
                        null,
                        null);
                    break;
                case "RxfcDebugParser":
                    CreateUsnifferParser(
                        parserType,
                        "usniffer_rxfc.h",
                        null,
                        config,
                        null,
                        null);
                    break;
                // Only this kind passes a trm strings file, and it has no plain debug-strings
                // file.
                case "LmacDebugParser":
                    CreateUsnifferParser(
                        parserType,
                        "usniffer_lmac.h",
                        null,
                        config,
                        "trm_dbg_string.list",
                        null);
                    break;
                case "HostTargetDebugParser":
                    CreateUsnifferParser(
                        parserType,
                        "usniffer_host_target.h",
                        null,
                        config,
                        null,
                        null);
                    break;
                case "DspDebugParser":
                    CreateUsnifferParser(
                        parserType,
                        "usniffer_dsp.h",
                        null,
                        config,
                        null,
                        null);
                    break;
                case "PeriphDebugParser":
                    CreatePeriphParser(config);
                    break;
                case "SignalAnalyzerNamesMap":
                    CreateSignalAnalyzerNamesMap(config);
                    break;

            }
        }

        /// <summary>
        /// Returns null when the type was never added; a null type name makes TryGetValue throw,
        /// which is rethrown as an ArgumentException.
        /// </summary>
        public USnifferEventParser GetUSnifferParser(string parserType)
        {
            USnifferEventParser usnifferParser;
            try
            {
                UsnifferParsersDict.TryGetValue(parserType, out usnifferParser);
            }
            catch
            {
                throw new ArgumentException("Unexpected");
            }
            return usnifferParser;
        }

        public PeriphRegistersMap GetPeriphParser()
        {
            return PeriphParser;
        }

        public SignalAnalyzerNamesMap GetSignalAnalyzerNamesMap()
        {
            return signalAnalyzerNamesMap;
        }

        /// <summary>
        /// Rxfc and Lmac parsers are marked to print the short version.
        /// </summary>
        private void CreateUsnifferParser(string parserType, string mainParseFile, string debugStringsFileName,
            ContextConfiguration config, string trmStringsFile = null, IEnumerable<string> additionalIncludeFiles = null)
        {
            USnifferEventParser usnifferParser = new USnifferEventParser();
            if (parserType == "RxfcDebugParser" || parserType == "LmacDebugParser")
            {
                usnifferParser.PrintShortVersion = true;
            }

            //Determine CPU to calling the right address translate function
            if (parserType == "UmacUsnifferDebugParser")
            {
                // This sets a value on PcSamplingPacket itself, so adding the UMAC parser affects
                // address translation for every PcSamplingPacket use, and it happens before the
                // duplicate check below.
                PcSamplingPacket.CurCpuIndex = 1;
            }

            if (!UsnifferParsersDict.ContainsKey(parserType))
            {
                // Init runs before the parser is added, so if Init throws, nothing is registered
                // for this type.
                usnifferParser.Init(mainParseFile, debugStringsFileName, config, trmStringsFile, additionalIncludeFiles);
                UsnifferParsersDict.Add(parserType, usnifferParser);
            }

        }

        private void CreatePeriphParser(ContextConfiguration config)
        {
            if (PeriphParser != null) return;
            // Register headers whose paths contain one of these words are not loaded.
            var wordsToIgnore = new List<string> {"mfu_", "pcieClinkCsrRegs.h"};
            PeriphParser = new PeriphRegistersMap(config, wordsToIgnore, "");
        }

        /// <summary>
        /// Built at most once; later calls keep the first instance.
        /// </summary>
        private void CreateSignalAnalyzerNamesMap(ContextConfiguration config)
        {
            if (signalAnalyzerNamesMap != null) return;
            signalAnalyzerNamesMap = new SignalAnalyzerNamesMap(config);
        }
    }
}
