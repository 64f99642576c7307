/*
 * Reads one listing file line by line into lookup tables. They map program counters to C source
 * lines, assembly lines and enclosing function names, and map low addresses to global variable
 * names. Each line is tried against five patterns in turn; the first match wins, and lines that
 * match none are skipped. PC keys are stored shifted right by one. So GetAsmLine and GetCLine
 * expect a PC that is already shifted, while Pc2Func and GetDestFunc take a raw PC and shift it
 * themselves. The tables are filled once in the constructor and only read after that.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace LdbgParser.Parsers {
    internal class MemoryLayout {
        /// <summary>
        /// Keyed by the exact low address from each GLOB line. Addresses inside a variable have no
        /// entry.
        /// </summary>
        internal Dictionary<uint, string> m_MapLowAddressToGlobalVarName { get; private set; }
        /// <summary>
        /// Keys are PCs shifted right by one, for example "(1a)" is stored under 0xd.
        /// </summary>
        internal Dictionary<uint, string> m_MapPc2CLine { get; private set; }
        internal Dictionary<uint, string> m_MapPc2AsmLine { get; private set; }
        /// <summary>
        /// One entry per shifted PC inside each FUNC range, so large functions add many keys.
        /// </summary>
        internal Dictionary<uint, string> m_MapPc2Func { get; private set; }

        /// <summary>
        /// Keeps both bounds of every GLOB entry. The lookups in this class use
        /// m_MapLowAddressToGlobalVarName instead.
        /// </summary>
        private List<GlobalVariable> m_GlobalVarsList;

        /// <summary>
        /// Taken from the GLOBAL DATA RANGE line, high value first. If that line appears more than
        /// once, the last one wins.
        /// </summary>
        private uint m_GlobalsHiAddress;
        private uint m_GlobalsLoAddress;

        private void InitMemoryLayout(string lstPath) {
            using (StreamReader reader = new StreamReader(lstPath)) {
                // If the file cannot be opened, the StreamReader constructor throws before any
                // table is created, so the properties stay null.
                var line = reader.ReadLine();
                m_GlobalVarsList = new List<GlobalVariable>();
                m_MapLowAddressToGlobalVarName = new Dictionary<uint, string>();
                m_MapPc2Func = new Dictionary<uint, string>();
                m_MapPc2AsmLine = new Dictionary<uint, string>();
                m_MapPc2CLine = new Dictionary<uint, string>();
                while (line != null) {
                    // A C line starts in column zero with "(hex)". The ASM pattern below needs
                    // leading whitespace, so this test must come first to tell the two apart.
                    var matchObj = Regex.Match(line, @"^\((\S+)\)\s+(.*)$");
                    if (matchObj.Success) {
                        //C
                        // bit #0 indicates the instruction length xxx_1 extension  
                        uint keyPc = (Convert.ToUInt32(matchObj.Groups[1].Value, 16)) >> 1;
                        // Add throws on a repeated key, which ends the whole parse. For example
                        // "(1a)" and "(1b)" both shift to 0xd and collide.
                        m_MapPc2CLine.Add(keyPc, matchObj.Groups[2].Value);
                        line = reader.ReadLine();
                        continue;
                    }

                    // The same "(hex) text" shape with leading whitespace is an assembly line,
                    // keyed the same shifted way.
                    matchObj = Regex.Match(line, @"^\s+\((\S+)\)\s+(.*)$");
                    if (matchObj.Success) {
                        //ASM
                        // bit #0 indicates the instruction length xxx_1 extension  
                        uint keyPc = (Convert.ToUInt32(matchObj.Groups[1].Value, 16)) >> 1;
                        m_MapPc2AsmLine.Add(keyPc, matchObj.Groups[2].Value);
                        line = reader.ReadLine();
                        continue;
                    }

                    // A GLOB line gives the high address, then the low address, then the name.
                    // Data addresses are not shifted. A repeated low address makes Add throw.
                    matchObj = Regex.Match(line, @"^\s*GLOB\s+(0x\S+)\s+(0x\S+)\s+(\S+)\s*$");
                    if (matchObj.Success) {
                        //GlobalVAr
                        var gl = new GlobalVariable {
                            HighAddress = Convert.ToUInt32(matchObj.Groups[1].Value, 16),
                            LowAddress = Convert.ToUInt32(matchObj.Groups[2].Value, 16),
                            Name = matchObj.Groups[3].Value
                        };
                        m_GlobalVarsList.Add(gl);
                        m_MapLowAddressToGlobalVarName.Add(gl.LowAddress, gl.Name);
                        line = reader.ReadLine();
                        continue;
                    }

                    // A FUNC line also gives the high address before the low one, and both are
                    // shifted like code PCs.
                    matchObj = Regex.Match(line, @"^\s*FUNC\s+(0x\S+)\s+(0x\S+)\s+(\S+)");
                    if (matchObj.Success) {
                        //FUNC
                        uint funcHigh = (Convert.ToUInt32(matchObj.Groups[1].Value, 16)) >> 1;
                        uint funcLow = (Convert.ToUInt32(matchObj.Groups[2].Value, 16)) >> 1;
                        string func = matchObj.Groups[3].Value;
                        // Fills every shifted PC from low up to, but not including, high, and the
                        // first function to claim a PC keeps it. For example "FUNC 0x20 0x10 foo"
                        // gives keys 8 through 15. If high is not above low, nothing is added.
                        for (uint i = funcLow; i < funcHigh; i++) {
                            if (!m_MapPc2Func.ContainsKey(i)) {
                                m_MapPc2Func.Add(i, func);
                            }
                        }

                        line = reader.ReadLine();
                        continue;
                    }

                    // "GLOB\s+" above needs whitespace right after GLOB, so a GLOBAL DATA RANGE
                    // line falls through to this pattern.
                    matchObj =
                        Regex.Match(line, @"^\s*GLOBAL\s+DATA\s+RANGE\s+(0x\S+)\s*:\s*(0x\S+)\s*$");
                    if (matchObj.Success) {
                        //GlobalVAr
                        m_GlobalsHiAddress = Convert.ToUInt32(matchObj.Groups[1].Value, 16);
                        m_GlobalsLoAddress = Convert.ToUInt32(matchObj.Groups[2].Value, 16);
                        line = reader.ReadLine();
                        continue;
                    }

                    line = reader.ReadLine();
                }
            }
        }

        public MemoryLayout(string lstPath) {
            InitMemoryLayout(lstPath);
        }

        /// <summary>
        /// basePc must already be shifted right by one. This lookup does not shift it.
        /// </summary>
        public bool GetAsmLine(uint basePc, out string ret) {
            return m_MapPc2AsmLine.TryGetValue(basePc, out ret);
        }

        public bool GetCLine(uint basePc, out string ret) {
            return m_MapPc2CLine.TryGetValue(basePc, out ret);
        }

        /// <summary>
        /// Only an exact low address resolves.
        /// </summary>
        public bool GetGlobalName(uint basePc, out string ret) {
            return m_MapLowAddressToGlobalVarName.TryGetValue(basePc, out ret);
        }

        public string Pc2Func(uint basePc) {
            string func = "";
            // The raw PC is shifted here, so PC 0x22 looks up key 0x11. An unknown PC gives
            // "__undefined__".
            if (!m_MapPc2Func.TryGetValue(basePc >> 1, out func)) {
                return "__undefined__";
            }

            return func;
        }

        public string GetDestFunc(uint pc) {
            string destFunc = "";
            string asmString = "";
            // The raw PC is shifted to the same key form used for the assembly table.
            if (!m_MapPc2AsmLine.TryGetValue(pc >> 1, out asmString)) {
                return "__undefined__";
            }

            // Text made of exactly two tokens, such as "bl foo", becomes "foo()". Any other shape
            // is returned as it is.
            var match = Regex.Match(asmString, @"^\s*(\S+)\s+(\S+)\s*$");
            if (match.Success) {
                destFunc = match.Groups[2].Value + "()";
            }
            else {
                destFunc = asmString;
            }

            return destFunc;
        }

        /// <summary>
        /// One record per GLOB line.
        /// </summary>
        private class GlobalVariable {
            public uint LowAddress;
            public uint HighAddress;
            public string Name;
        }
    }
}
