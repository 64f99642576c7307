/*
 * Builds auxiliary decoders on request and caches them under a type string. AddParser turns
 * "AuxIDebugParser" and "AuxRDebugParser" into USnifferEventParser instances, each initialized
 * from its own header file. "AuxPeriphParser" becomes one PeriphRegistersMap built from "auxCnv"
 * register files, and any other type is ignored. Callers fetch a decoder with the same string
 * through GetUSnifferParser or GetPeriphParser, and get null if it was never added. Adding a type
 * a second time changes nothing.
 */
using System;
using System.Collections.Generic;
using LdbgParser.Packets;
using LdbgParser.Printers;

namespace LdbgParser.Parsers {
    public class AuxiliaryParser : IParser {
        /// <summary>
        /// Holds only the uSniffer decoders. The peripheral map is kept in PeriphParser, so this
        /// dictionary never has an "AuxPeriphParser" key.
        /// </summary>
        private readonly Dictionary<string, USnifferEventParser> UsnifferParsersDict;

        public AuxiliaryParser() {
            UsnifferParsersDict = new Dictionary<string, USnifferEventParser>();
        }

        private bool Exists(string parserType) {
            return UsnifferParsersDict.ContainsKey(parserType);
        }

        public void AddParser(string parserType, ContextConfiguration config) {
            // For "AuxPeriphParser" this check always passes, since that key never enters the
            // dictionary. CreateAuxPeriphParser's own null check then stops it from being rebuilt.
            if (!Exists(parserType)) {
                switch (parserType) {
                    case "AuxIDebugParser":
                        CreateUsnifferParser(parserType, "usniffer_aux_i.h", null, config);
                        break;
                    case "AuxRDebugParser":
                        CreateUsnifferParser(parserType, "usniffer_aux_r.h", null, config);
                        break;
                    case "AuxPeriphParser":
                        CreateAuxPeriphParser(config);
                        break;
                }
            }
        }

        public PeriphRegistersMap PeriphParser { get; private set; }

        public USnifferEventParser GetUSnifferParser(string parserType) {
            USnifferEventParser parser;
            try {
                // A missing key leaves parser null, and that null is returned. A null key makes
                // TryGetValue throw, and that exception is rethrown as ArgumentException.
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

        private void CreateUsnifferParser(string parserType, string mainParseFile, string debugStringsFileName,
            ContextConfiguration config, string trmStringsFile = null) {
            if (!UsnifferParsersDict.ContainsKey(parserType)) {
                var usnifferParser = new USnifferEventParser();
                // Init runs before Add, so if Init throws, no entry is stored and the same type
                // can be tried again.
                usnifferParser.Init(mainParseFile, debugStringsFileName, config, trmStringsFile);
                UsnifferParsersDict.Add(parserType, usnifferParser);
            }
        }

        private void CreateAuxPeriphParser(ContextConfiguration config) {
            if (PeriphParser == null) {
                // With an empty ignore list, every file matching "auxCnv*Regs*.h" in the devtrace
                // folder is loaded.
                PeriphParser = new PeriphRegistersMap(config, new string[] { }, "auxCnv");
            }
        }
    }
}
