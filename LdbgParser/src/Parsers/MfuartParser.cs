/*
 * Creates the decoders for Mfuart sources on request and holds them. These are one
 * PeriphRegistersMap built from "mfu" register files, one MfuartLoggerParser, and
 * USnifferEventParser instances keyed by type string. AddParser skips any type that is already
 * present and ignores unknown types. The getters return the stored instance, or null if it was
 * never added. All three holders are public, so callers can also set them directly.
 */
using System;
using System.Collections.Generic;
using LdbgParser.Packets;
using LdbgParser.Printers;

namespace LdbgParser.Parsers {
    public class MfuartParser : IParser {
        public PeriphRegistersMap PeriphParser { get; set; }
        /// <summary>
        /// Holds only "MfuartSwDebugParser" and "MfuartPcDebugParser". The other two kinds have
        /// fields of their own.
        /// </summary>
        public Dictionary<string, USnifferEventParser> UsnifferParsersDict;
        public MfuartLoggerParser MfuartLoggerParser;

        public MfuartParser() {
            UsnifferParsersDict = new Dictionary<string, USnifferEventParser>();
        }

        /// <summary>
        /// Must match the cases in AddParser. The peripheral and logger types are tested by their
        /// fields because they never enter the dictionary.
        /// </summary>
        private bool Exists(string parserType) {
            switch (parserType) {
                case "AhbPeriphDebugParser":
                    return PeriphParser != null;
                case "MfuartLoggerDebugParser":
                    return MfuartLoggerParser != null;
                default:
                    return UsnifferParsersDict.ContainsKey(parserType);
            }
        }

        public void AddParser(string parserType, ContextConfiguration config) {
            if (!Exists(parserType)) {
                switch (parserType) {
                    case "AhbPeriphDebugParser":
                        CreateAhbPeriphParser(config);
                        break;
                    case "MfuartSwDebugParser":
                        // Only the Sw decoder also loads the debug string file
                        // "mfu_dbg_string.hex". The Pc decoder passes null for it.
                        CreateUsnifferParser(parserType, "usniffer_mfu_sw.h", "mfu_dbg_string.hex", config);
                        break;
                    case "MfuartPcDebugParser":
                        CreateUsnifferParser(parserType, "usniffer_mfu_pc.h", null, config);
                        break;
                    case "MfuartLoggerDebugParser":
                        CreateMfuartLoggerParser(config);
                        break;
                }
            }
        }

        public USnifferEventParser GetUSnifferParser(string parserType) {
            USnifferEventParser parser;
            try {
                // A missing key returns null. A null key's exception is rethrown as
                // ArgumentException.
                UsnifferParsersDict.TryGetValue(parserType, out parser);
            }
            catch {
                throw new ArgumentException("Unexpected");
            }

            return parser;
        }

        public PeriphRegistersMap GetPeriphParser() {
            return PeriphParser;
        }

        public SignalAnalyzerNamesMap GetSignalAnalyzerNamesMap() {
            return null;
        }

        public MfuartLoggerParser GetMfuartLoggerParser() {
            return MfuartLoggerParser;
        }

        private void CreateUsnifferParser(string parserType, string mainParseFile, string debugStringsFileName,
            ContextConfiguration config, string trmStringsFile = null) {
            // The decoder is constructed before the key check. If the key already exists, it is
            // thrown away without Init.
            var usnifferParser = new USnifferEventParser();
            if (!UsnifferParsersDict.ContainsKey(parserType)) {
                // Init runs before Add, so a failed Init stores nothing.
                usnifferParser.Init(mainParseFile, debugStringsFileName, config, trmStringsFile);
                UsnifferParsersDict.Add(parserType, usnifferParser);
            }
        }

        private void CreateAhbPeriphParser(ContextConfiguration config) {
            if (PeriphParser == null) {
                // With an empty ignore list, every "mfu*Regs*.h" file in the devtrace folder is
                // loaded.
                PeriphParser = new PeriphRegistersMap(config, new string[] { }, "mfu");
            }
        }

        private void CreateMfuartLoggerParser(ContextConfiguration config) {
            if (MfuartLoggerParser == null) {
                MfuartLoggerParser = new MfuartLoggerParser(config);
            }
        }
    }
}
