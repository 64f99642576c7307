/*
 * Builds PC and address lookup tables from two files. A disassembly listing maps PCs to assembly
 * text, and a linker map gives low addresses of global variables and address ranges of functions.
 * Unlike MemoryLayout, PCs are stored as they are and every getter uses the PC it is given. Each
 * map entry spans two lines, the section name and then its addresses, so the map parser joins each
 * pair of neighbouring lines with a newline and matches them together. All tables are filled once
 * in the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using LdbgParser.Packets;

namespace LdbgParser.Parsers {
    public class MfuartMemoryLayout {
        private List<GlobalVariable> m_GlobalVarsList;

        private Dictionary<uint, string> m_MapLowAddressToGlobalVarName;

        private Dictionary<uint, string> m_MapPc2AsmLine;
        private Dictionary<uint, string> m_MapPc2Func;

        /// <summary>
        /// The listing is read before the map, and the two fill separate tables.
        /// </summary>
        private void InitMemoryLayout(string lstPath, string mapPath) {
            m_GlobalVarsList = new List<GlobalVariable>();
            m_MapLowAddressToGlobalVarName = new Dictionary<uint, string>();
            m_MapPc2Func = new Dictionary<uint, string>();
            m_MapPc2AsmLine = new Dictionary<uint, string>();
            InitMapPc2Asm(lstPath);
            InitGlobalsAndMapFunc(mapPath);
        }

        private void InitMapPc2Asm(string lstPath) {
            //0000012c:  6309             strh r1, [r1, #0x18]
            const string mapPc2AsmPatern = @"^([a-fA-F0-9]+):\s+[a-fA-F0-9]{2}[a-fA-F0-9]*\s*(.*)$";
            using (StreamReader reader = new StreamReader(lstPath)) {
                string line;
                while ((line = reader.ReadLine()) != null) {
                    Match matchObj = Regex.Match(line, mapPc2AsmPatern);
                    if (matchObj.Success) {
                        // A PC with too many hex digits, or a repeated PC, is skipped. For a
                        // repeated PC the first text is kept.
                        try {
                            uint keyPc = Convert.ToUInt32(matchObj.Groups[1].Value, 16);
                            m_MapPc2AsmLine.Add(keyPc, matchObj.Groups[2].Value);
                        }
                        catch {
                        }
                    }
                }
            }
        }

        private void InitGlobalsAndMapFunc(string mapPath) {
            // The first line must be a .data, .rodata, .sdata or .bss section with "$" parts, and
            // the name is the text after its last "$". The second line must start with two 8-digit
            // hex values, low address first, then high.
            const string globalsMapPaternRoData =
                @"^\s*\.((ro|s|)data|()bss)(\$.*)?\$(.*)\n\s*([a-fA-F0-9]{8})\s*([a-fA-F0-9]{8}).*$";
            // The same two-line shape for .text sections. Group 3 is the low address and group 4
            // the high one.
            const string funcMapPatern = @"^\s*\.text(\$.*)?\$(.*)\n\s*([a-fA-F0-9]{8})\s*([a-fA-F0-9]{8}).*$";
            using (StreamReader reader = new StreamReader(mapPath)) {
                // A map with fewer than two lines yields no entries, because the loop needs a
                // current line after the first.
                string previousLine = reader.ReadLine();
                string line = reader.ReadLine();
                while (line != null) {
                    // The pattern's "\n" lines up with the join made here, so each pair of lines
                    // is tested as one string.
                    Match matchObj = Regex.Match(previousLine + "\n" + line, globalsMapPaternRoData);
                    if (matchObj.Success) {
                        //GlobalVAr
                        try {
                            var gl = new GlobalVariable
                            {
                                HighAddress = Convert.ToUInt32(matchObj.Groups[7].Value, 16),
                                LowAddress = Convert.ToUInt32(matchObj.Groups[6].Value, 16),
                                Name = matchObj.Groups[5].Value
                            };
                            m_GlobalVarsList.Add(gl);
                            // A repeated low address throws, and the catch skips the entry. The
                            // record was already added to the list, and the pair is then tested
                            // against the function pattern too.
                            m_MapLowAddressToGlobalVarName.Add(gl.LowAddress, gl.Name);
                            previousLine = line;
                            line = reader.ReadLine();
                            continue;
                        }
                        catch {
                        }
                    }

                    matchObj = Regex.Match(previousLine + "\n" + line, funcMapPatern);
                    if (matchObj.Success) {
                        //FUNC
                        uint funcHigh = Convert.ToUInt32(matchObj.Groups[4].Value, 16);
                        uint funcLow = Convert.ToUInt32(matchObj.Groups[3].Value, 16);
                        string func = matchObj.Groups[2].Value;
                        // Includes both ends, with one key for each byte address. For example low
                        // 0x100 and high 0x103 give four keys. The first function to claim an
                        // address keeps it.
                        for (uint i = funcLow; i <= funcHigh; i++) {
                            if (!m_MapPc2Func.ContainsKey(i)) {
                                m_MapPc2Func.Add(i, func);
                            }
                        }

                        // Both branches move the window forward by one line, so every line is
                        // tested both as the name line and as the address line.
                        previousLine = line;
                        line = reader.ReadLine();
                    }
                    else {
                        previousLine = line;
                        line = reader.ReadLine();
                    }
                }
            }
        }

        public MfuartMemoryLayout(string lstPath, string mapPath) {
            InitMemoryLayout(lstPath, mapPath);
        }

        public string GetDestFunc(uint pc) {
            string destFunc;
            // The PC is used as given, with no shift.
            if (!m_MapPc2AsmLine.TryGetValue(pc, out var asmString)) {
                return "__undefined__";
            }

            // Text made of exactly two tokens, such as "bl foo", becomes "foo()". Any other text
            // is returned unchanged.
            var match = Regex.Match(asmString, @"^\s*(\S+)\s+(\S+)\s*$");
            if (match.Success) {
                destFunc = match.Groups[2].Value + "()";
            }
            else {
                destFunc = asmString;
            }

            return destFunc;
        }

        public string Pc2Func(uint basePc) {
            if (!m_MapPc2Func.TryGetValue(basePc, out var func)) {
                return "__undefined__";
            }

            return func;
        }

        /// <summary>
        /// Only an exact low address from a data or bss entry resolves.
        /// </summary>
        public bool GetGlobalName(uint basePc, out string ret) {
            return m_MapLowAddressToGlobalVarName.TryGetValue(basePc, out ret);
        }
    }
}
