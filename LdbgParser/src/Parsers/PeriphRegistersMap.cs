/*
 * Maps peripheral register addresses to register names and subfield layouts. These come from "// @
 * reg_def" comment lines in the devtrace folder's *Regs*.h headers. Each definition covers a range
 * of addresses, ends included, in 4-byte steps. Low OFDM_, CCK_ and ANA_ addresses are moved into
 * their own periphery windows, and every address whose bits 20–23 equal 10 also gets alias
 * addresses. A lookup by address falls back to a bracketed hex string. The subfield tables turn a
 * register value into per-field display text or GenericField items.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using LdbgParser.Printers;
using Types.Extensions.String;

namespace LdbgParser.Parsers {
    /// <summary>
    /// One register word. Several addresses can point to the same object.
    /// </summary>
    public class PeriphReg {
        public string Name { get; set; }
        /// <summary>
        /// "LMAC1" on region-10 registers, "LMAC2" on their bit-20 alias, and otherwise empty.
        /// </summary>
        public string Image { get; set; } = string.Empty;
        /// <summary>
        /// Position of this address within its reg_def range, counted in 4-byte words.
        /// </summary>
        public uint Index { get; set; }
    }

    public class PeriphRegistersMap {
        /// <summary>
        /// Static, so all instances share it. It records the folder of the most recently built map.
        /// </summary>
        private static string DevTracePath = string.Empty;
        public Dictionary<uint, PeriphReg> MapAddresToRegister;
        public Dictionary<string, List<PeriphRegSubfield>> MapNameToSubfields;

        private const uint LmacPeripheryBase = 0xA00000;
        private const uint OfdmPeripheryBase = 0xA40000;
        private const uint CckPeripheryBase = 0xA80000;
        private const uint AnaPeripheryBase = 0xAC0000;
        /// <summary>
        /// Bits 20–23 of an address select a region. 0xA00000 to 0xAFFFFF is region 10.
        /// </summary>
        private static readonly int RegsMask = 0x00F00000;
        private static readonly int RegsPos = 20;

        public List<uint>[] PendingPhyRegRd;
        public bool IsLastWmalOperationPush;

        private void AddRegsFileToMap(string path) {
            using (StreamReader reader = new StreamReader(path)) {
                var line = reader.ReadLine();
                while (line != null) {
                    Match matchObj = Regex.Match(line,
                        @"^\s*\/\/\s*@\s*reg_def\s*(0x\S+)\s*\-\s*(0x\S+)\s+(\S+)\s*:\s*(.*)$");
                    if (matchObj.Success) {
                        var regsAddressesBegin = Convert.ToUInt32(matchObj.Groups[1].Value, 16);
                        var regsAddressesEnd = Convert.ToUInt32(matchObj.Groups[2].Value, 16);
                        var name = matchObj.Groups[3].Value;
                        var subFields = matchObj.Groups[4].Value;
                        // Addresses below 0xA00000 are taken as offsets. OFDM_, CCK_ and ANA_
                        // offsets are multiplied by 4 and moved to their window, and any other
                        // name keeps base 0 and factor 1. For example OFDM_X 0x10-0x14 becomes
                        // 0xA40040-0xA40050.
                        if (regsAddressesBegin < LmacPeripheryBase) {
                            uint newBase = 0x00;
                            uint factor = 1;
                            if (name.StartsWith("OFDM_")) {
                                newBase = OfdmPeripheryBase;
                                factor = 4;
                            }

                            if (name.StartsWith("CCK_")) {
                                newBase = CckPeripheryBase;
                                factor = 4;
                            }

                            if (name.StartsWith("ANA_")) {
                                newBase = AnaPeripheryBase;
                                factor = 4;
                            }

                            regsAddressesBegin = newBase + (regsAddressesBegin * factor);
                            regsAddressesEnd = newBase + (regsAddressesEnd * factor);
                        }

                        // Steps by 4 and includes the end, so the example above yields five
                        // registers with indexes 0 to 4. If the end is below the start, nothing is
                        // added.
                        for (var curAddr = regsAddressesBegin;
                            curAddr <= regsAddressesEnd;
                            curAddr += 4) {
                            var curIndex = (curAddr - regsAddressesBegin) / 4;
                            var regValue = new PeriphReg {
                                Name = name,
                                Index = curIndex
                            };
                            // Plain assignment, so a later definition for the same address
                            // replaces an earlier one, including an alias stored before it.
                            MapAddresToRegister[curAddr] = regValue;
                            // The moved OFDM_, CCK_ and ANA_ windows also fall in region 10, so
                            // they get these aliases as well.
                            if ((curAddr & RegsMask) >> RegsPos == 10) {
                                // Setting bit 20 moves to region 11, for example 0xA00010 to
                                // 0xB00010. That alias is a separate object marked "LMAC2".
                                var aliasAddress = curAddr | (1u << RegsPos);
                                regValue.Image = "LMAC1";
                                // An alias never replaces an entry that is already there.
                                if (!MapAddresToRegister.ContainsKey(aliasAddress)) {
                                    MapAddresToRegister[aliasAddress] = new PeriphReg {
                                        Image = "LMAC2",
                                        Index = regValue.Index,
                                        Name = regValue.Name
                                    };
                                }

                                // Region replaced by 13, for example 0xA00010 to 0xD00010. This
                                // alias shares the "LMAC1" object.
                                aliasAddress = (curAddr & (uint)~RegsMask) | (13u << RegsPos);
                                if (!MapAddresToRegister.ContainsKey(aliasAddress)) {
                                    MapAddresToRegister[aliasAddress] = regValue;
                                }

                                // OR-ing 4 into region 10 gives region 14, for example 0xA00010 to
                                // 0xE00010.
                                aliasAddress = curAddr | (4u << RegsPos);
                                if (!MapAddresToRegister.ContainsKey(aliasAddress)) {
                                    MapAddresToRegister[aliasAddress] = regValue;
                                }
                            }
                        }

                        // The text after ":" is a comma-separated list of "number:number name"
                        // items. Items that do not match are dropped, so a definition can end up
                        // with an empty list.
                        var regFieldsStrings = subFields.Split(',');
                        var regFieldsList = new List<PeriphRegSubfield>();
                        foreach (var regFieldStr in regFieldsStrings) {
                            if (Regex.IsMatch(regFieldStr, @"^\s*(\d+)\s*:(\d+)\s+(\S+)\s*$")) {
                                var newRegField = new PeriphRegSubfield(regFieldStr);
                                regFieldsList.Add(newRegField);
                            }
                        }

                        // Keyed by register name, so the last definition of a name sets its
                        // subfields.
                        MapNameToSubfields[name] = regFieldsList;
                    }

                    line = reader.ReadLine();
                }
            }
        }

        private void InitMap(ContextConfiguration config, IEnumerable<string> wordsToIgnore, string regPrefix = "") {
            DevTracePath = config.DevtracePath;
            // Finds files matching the prefix plus "*Regs*.h", for example "mfu*Regs*.h". A file
            // is dropped if its full path contains any ignore word, and that includes directory
            // parts.
            var regsFilePath = Directory.GetFiles(config.DevtracePath, regPrefix + "*Regs*.h").ToList();
            var regsFilePathFilteredList = regsFilePath.Where(file => wordsToIgnore.Any(file.Contains) == false)
                .ToList();
            // Both maps are created anew, so building again throws away earlier contents.
            MapAddresToRegister = new Dictionary<uint, PeriphReg>();
            MapNameToSubfields = new Dictionary<string, List<PeriphRegSubfield>>();
            foreach (var filePath in regsFilePathFilteredList) {
                AddRegsFileToMap(filePath.AlignFilePathToLongPath());
            }
        }

        public string GetRegisterName(uint address, out uint index) {
            index = 0;
            if (MapAddresToRegister.TryGetValue(address, out var regValue)) {
                index = regValue.Index;
                return regValue.Name;
            }

            // An unknown address comes back as lowercase hex in brackets, for example
            // "[0xa00010]", with index 0.
            return $"[0x{address:x}]";
        }

        public string GetRegisterName(IEnumerable<uint> addresses, out uint index) {
            index = 0;
            // The first known address in sequence order wins. If none is known, the first address
            // is formatted, and an empty sequence makes First throw.
            foreach (var address in addresses) {
                if (MapAddresToRegister.TryGetValue(address, out var regValue)) {
                    index = regValue.Index;
                    return regValue.Name;
                }
            }

            return $"[0x{addresses.First():x}]";
        }

        public IEnumerable<string> GetSubFieldsDisplays(string regName, uint val, bool ignoreEmpty = true) {
            if (!MapNameToSubfields.ContainsKey(regName)) {
                return Enumerable.Empty<string>();
            }

            // Each field's display is produced lazily as the result is read.
            return MapNameToSubfields[regName].Select(field => field.GetDisplay(val, ignoreEmpty));
        }

        public void CreateSubGenericFields(List<GenericField> genericFieldsList, string regName, uint val,
            uint timeStamp) {
            if (MapNameToSubfields.TryGetValue(regName, out var fieldsList)) {
                foreach (var field in fieldsList) {
                    // Shifts the value down by the field's Lsb and applies its mask.
                    var fieldVal = (uint)((val >> field.Lsb) & field.Mask);
                    // A single-bit field is left out when it is 0. Wider fields are always added,
                    // even at 0.
                    if (fieldVal != 0 || field.Mask != 1) {
                        var genericField = new GenericField(field.Name, fieldVal, timeStamp, "x");
                        genericFieldsList.Add(genericField);
                    }
                }
            }
        }

        public PeriphRegistersMap(ContextConfiguration config, IEnumerable<string> wordsToIgnore, string regPrefix = "") {
            // MapAddresToRegister is null on a new instance, so every construction scans the
            // folder again.
            if (MapAddresToRegister == null || config.DevtracePath != DevTracePath) {
                InitMap(config, wordsToIgnore, regPrefix);
            }

            // Two empty pending lists at indexes 0 and 1. This class only creates them.
            PendingPhyRegRd = new List<uint>[2];
            PendingPhyRegRd[0] = new List<uint>();
            PendingPhyRegRd[1] = new List<uint>();
        }
    }
}
