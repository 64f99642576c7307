using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Types.Extensions.String;
using LdbgParser.Packets.Wifi.WifiPackets;

namespace LdbgParser.Parsers
{
    /// <summary>
    /// enables displaying data, either numbers, strings, flags or enums
    /// </summary>
    public class USnifferSubfield
    {
        /// <summary>
        /// Name keeps its type suffix (for example ".d" or ".macAddr"); the suffix picks the
        /// display method and is cut off for printing.
        /// </summary>
        public string Name;
        /// <summary>
        /// Mask is right-aligned: GetSubfieldVal shifts the field down by Pos before masking, so
        /// Mask has its low bits set and no shift of its own.
        /// </summary>
        public uint Mask;
        public int Pos;

        /// <summary>
        /// Set in the constructor from the name suffix, then forced to DisplayFlag for one-bit
        /// fields.
        /// </summary>
        private readonly DisplayMethod m_Method;

        #region Conditional members usage
        /// <summary>
        /// is this subfield valid depending on another subfield value?
        /// </summary>
        public bool IsConditionalOnOtherSubfield;
        /// <summary>
        /// the subfield name dependency
        /// </summary>
        public string ConditionalOnSubfieldName;
        /// <summary>
        /// enables hold all enum values for a specific subfield value
        /// </summary>
        private Dictionary<uint, string> m_MapValueToDisplay;
        /// <summary>
        /// enables hold all enums maps each per a specific value of the dependecy subfield
        /// </summary>
        private Dictionary<uint, Dictionary<uint, string>> m_MapConditionValueToMainMap;
        #endregion

        /// <summary>
        /// Name up to its first dot, or the whole Name when no known suffix matched; enum lines
        /// must start with it to be added.
        /// </summary>
        private string m_NameToPrint;

        public string TypeMacAddress(uint val)
        {
            // Takes the raw field value, not the subfield value, and prints only four bytes,
            // lowest byte first. Example: 0x44332211 prints as 11:22:33:44.
            return string.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}",  (val & 0xFF), (val & 0xFF00) >> 8, (val & 0xFF0000) >> 16, (val & 0xFF000000) >> 24);
        }

        private static string GetTimestampInMsecString(uint s)
        {
            // Treats the value as microseconds and prints milliseconds with up to three decimals.
            // Example: 12345 prints as 12.345.
            return (s/1000d).ToString("0.###");
        }

        /// <summary>
        /// return the dispaly after all calculations this subfield needs to make
        /// </summary>
        /// see: <see cref="DisplayMethod"/> for output examples per input and output method 
        /// <param name="val">the packet based value of this subfield</param>
        /// <param name="devTracePath"></param>
        /// <returns>String with proper calcualtions based on a predefined list of permutations enabeled by the system</returns>
        public string GetSubfieldDisplay(uint val, string devTracePath)
        {
            //Regular case
            if (m_MapValueToDisplay == null)
            {
                // Flags print only their name and only when set, so a clear flag adds nothing to
                // the line.
                if (m_Method == DisplayMethod.DisplayFlag)
                {
                    return (GetSubfieldVal(val) != 0) ? m_NameToPrint + ", " : "";
                }

                if (m_Method == DisplayMethod.DisplayHex)
                {
                    return string.Format("{0} 0x{1:x}, ", m_NameToPrint, GetSubfieldVal(val));
                }

                if (m_Method == DisplayMethod.DisplayMacAddress)
                {
                    // MAC, function, systime and global entries end with "," and no trailing
                    // space, unlike the other formats.
                    return m_NameToPrint + " " + TypeMacAddress(val) + ",";
                }

                if (m_Method == DisplayMethod.DisplayFunction)
                {
                    return (m_NameToPrint ) + " " + PcSamplingPacket.GetFuncAddressName(val, devTracePath) + ",";
                }

                if (m_Method == DisplayMethod.DisplaySystime)
                {
                    return (m_NameToPrint) + " " + GetTimestampInMsecString(val) + ",";
                }

                if (m_Method == DisplayMethod.DisplayGlobal)
                {
                    return (m_NameToPrint) + " " + PcSamplingPacket.GetGlobalAddressName(val, devTracePath) + ",";
                }
                else
                    return string.Format("{0} {1}, ", m_NameToPrint, GetSubfieldVal(val));

            } //if(m_MapValueToDisplay == null)

            //Enum case
            string enumStr;
            // An enum hit still keeps the number for hex and decimal fields; values missing from
            // the map fall through to plain formatting.
            if (m_MapValueToDisplay.TryGetValue(GetSubfieldVal(val), out enumStr) == true)
            {
                if (m_Method == DisplayMethod.DisplayHex)
                {
                    return string.Format("{0} {1} (0x{2:x}), ", m_NameToPrint, enumStr, GetSubfieldVal(val));
                }
                else if (m_Method == DisplayMethod.DisplayDecimal)
                {
                    return string.Format("{0} {1} ({2}), ", m_NameToPrint, enumStr, GetSubfieldVal(val));
                }
                else
                {
                    return (m_NameToPrint) + " " + enumStr + ", ";
                }
            }else { //ENUM NOT FOUND

                if (m_Method == DisplayMethod.DisplayFlag)
                {
                    return (GetSubfieldVal(val) != 0) ? m_NameToPrint + ", " : "";
                }

                if (m_Method == DisplayMethod.DisplayHex)
                {
                    return string.Format("{0} 0x{1:x}, ", m_NameToPrint, GetSubfieldVal(val));
                }

                if (m_Method == DisplayMethod.DisplayMacAddress)
                {
                    return m_NameToPrint + " " + TypeMacAddress(val) + ",";
                }
                else
                    return string.Format("{0} {1}, ", m_NameToPrint, GetSubfieldVal(val));

            }//else - ENUM NOT FOUND
        }//GetSubfieldDisplay


        /// <summary>
        /// return display after calculations also considering a possible depndency between this subfield and a second subfield
        /// </summary>
        /// <param name="val">packaet-based value of this subfield</param>
        /// <param name="conditionalVal">the packet-based value of the subfield this one depends on</param>
        /// <param name="devTracePath"></param>
        /// <returns>display string</returns>
        public string GetSubfieldDisplayWithConditionalStatement(uint val, uint conditionalVal, string devTracePath)
        {
            // Overwrites the active enum map with the one for this condition value, or with null
            // when there is none, so the display then falls back to plain formatting.
            m_MapConditionValueToMainMap.TryGetValue(conditionalVal, out m_MapValueToDisplay);
            return GetSubfieldDisplay(val, devTracePath);
        }


        /// <summary>
        /// get the validated value of this specific subfield
        /// </summary>
        /// <param name="fieldValue">packet value of the part tthe subfiled belongs to</param>
        /// <returns>validated value, based on this subfield configuration</returns>
        public uint GetSubfieldVal(uint fieldValue)
        {
            // Example: Pos 3 and Mask 0x3 on 0x1C give (0x1C >> 3) & 0x3 = 3.
            return ((fieldValue >> Pos) & Mask);
        }

        /// <summary>
        /// Parses one "enum" or "global_enum" header line into value-to-text pairs; any other line
        /// is ignored.
        /// </summary>
        public void AddDisplayVals(string inputStr)
        {
            string conditionalValStr = null;
            //Example:
            //global_enum(MCS_TYPE) TX_VECTOR_HE (4:3): 0, QPSK 1/2//,16-QAM 3/4 // bit[11..27]
            var splitResult = Regex.Match(inputStr, @"^\s*enum\s+(.*)");
            if (!splitResult.Success)
            {
                var globalEnumRegex = @"^\s*global_enum(\S+)\s*(.*)";
                splitResult = Regex.Match(inputStr, globalEnumRegex);
                if (!splitResult.Success)
                {
                    return; //this is not enum case
                }
                else
                {
                    //Got global enum => translate it to enum as it is identical
                    string globalEnum;
                    // Strips the parentheses round the global enum name and appends its value list
                    // after a colon, so the rest of the method parses it like a plain enum line.
                    ParserGlobals.GetGlobalEnum(splitResult.Groups[1].Value.Trim( new[] { ')' }).Trim( new[] { '(' }), out globalEnum);
                    inputStr = "enum " + splitResult.Groups[2].Value + ": " + globalEnum;
                }
            }
            if (m_MapValueToDisplay == null)
            {
                m_MapValueToDisplay = new Dictionary<UInt32, string>();
            }

            inputStr = Regex.Replace(inputStr, @"^\s*enum\s+(.*)", @"$1");

            string enumName;
            string enumStr;

            // Splits at the last colon that is followed by text: the name and its optional
            // condition go before it, the value list after it.
            splitResult = Regex.Match(inputStr, @"\s*(.*\S)\s*:(.*)");
            if (splitResult.Success)
            {
                enumName = splitResult.Groups[1].Value;
                enumStr = splitResult.Groups[2].Value;
            }
            else
            {
                return;
            }

            if (!enumName.StartsWith(m_NameToPrint))
            {
                return; //enum doesn't match usniffer name; skip
            }

            // A name like "MCS_TYPE (mcs=0x0)" makes this map valid only when subfield "mcs" holds
            // 0.
            splitResult = Regex.Match(enumName, @"(\S+)\s*\(\s*(\S+)\s*=\s*(\d\S*)\s*\)"); //e.g. MCS_TYPE (mcs=0x0)
            if (splitResult.Success)
            {
                IsConditionalOnOtherSubfield = true;
                conditionalValStr = splitResult.Groups[3].Value;
                ConditionalOnSubfieldName = splitResult.Groups[2].Value;
                if (m_MapConditionValueToMainMap == null)
                {
                    m_MapConditionValueToMainMap = new Dictionary<UInt32, Dictionary<UInt32, string>>();
                }
            }

            enumStr = enumStr.Replace(@"//", (string.Empty));
            enumStr = enumStr.Trim();
            // Both "," and "." separate pairs, so enum texts can't contain either.
            var enumPairs = (from str in enumStr.Split(new[] { ",", "." }, StringSplitOptions.RemoveEmptyEntries) select str.Trim()).ToArray(); // split enum vals strings
            foreach (string enumPair in enumPairs)
            {
                UInt32 val;
                Int32 fromBase = 10;
                splitResult = Regex.Match(enumPair, @"(\d+\S*)\s+(\S+)");
                if (splitResult.Success)
                {
                    if (splitResult.Groups[1].Value.StartsWith("0x"))
                    {
                        fromBase = 16;
                    }
                    try
                    {
                        val = Convert.ToUInt32(splitResult.Groups[1].Value, fromBase);
                        // On a duplicate value the first text wins and later ones are dropped.
                        if (m_MapValueToDisplay.ContainsKey(val) == false)
                        {
                            m_MapValueToDisplay.Add(val, splitResult.Groups[2].Value);
                        }
                    }
                    catch 
                    {
                        // ignored
                    }
                }
            }//foreach (string enumPair in enumPairs)

            if (IsConditionalOnOtherSubfield && conditionalValStr != null)
            {
                // A repeated condition value makes Add throw, and so does a value that isn't a
                // number.
                if (conditionalValStr.StartsWith("0x"))
                {
                    conditionalValStr = conditionalValStr.TrimStart(new[] { '0' });
                    conditionalValStr = conditionalValStr.TrimStart(new[] { 'x' });
                    m_MapConditionValueToMainMap.Add(Convert.ToUInt32(conditionalValStr, 16), m_MapValueToDisplay);
                }
                else
                {
                    m_MapConditionValueToMainMap.Add(Convert.ToUInt32(conditionalValStr, 10), m_MapValueToDisplay);
                }
                // Cleared so the next conditional line starts a new map and the regular path sees
                // no enum.
                m_MapValueToDisplay = null;
            }

        } //AddDisplayVals

        /// <summary>
        /// The main constructor of this file
        /// </summary>
        /// <param name="input">has all the data in raw format for further proceccing</param>
        public USnifferSubfield(string input)
        {
            m_MapConditionValueToMainMap = null;
            IsConditionalOnOtherSubfield = false;
            // Slashes are removed so comment markers don't break the bit-range pattern.
            input = input.Replace("/", "");
            input = input.Replace("\\", "");
            // "high:low name" form, for example "11:8 foo.d".
            var splitresult = Regex.Match(input, @"^\s*(\d+)\s*:(\d+)\s+(\S+)\s*$");
            m_MapValueToDisplay = null;
            if (splitresult.Success)
            {
                int highBit = Convert.ToInt32(splitresult.Groups[1].Value);
                int lowBit = Convert.ToInt32(splitresult.Groups[2].Value);
                if (highBit > lowBit)
                {
                    // Width is high minus low plus one. Example: 11:8 gives (1 << 3) | 7 = 0xF.
                    Mask = (1U << (highBit - lowBit)) | ((1U << (highBit - lowBit)) - 1);
                }
                else
                {
                    Mask = (1U << (lowBit - highBit)) | ((1U << (lowBit - highBit)) - 1);
                }
                Pos = Math.Min(highBit,lowBit);
                Name = splitresult.Groups[3].Value;
            }
            else
            {
                // "bit name" form is a single bit, so it always ends up as a flag.
                splitresult = Regex.Match(input, @"^\s*(\d+)\s+(\S+)\s*$");
                if (splitresult.Success)
                {
                    Mask = 1;
                    Pos = Convert.ToInt32(splitresult.Groups[1].Value);
                    Name = splitresult.Groups[2].Value;
                }
            }

            // If neither pattern matched, Name stays null, Mask stays 0 and the method stays
            // DisplayDecimal, the enum default.
            if (Name != null)
            {
                // Checked before ".d" because "systime.d" also ends in ".d".
                if (Name.EndsWith("systime.d") || Name.EndsWith(".time"))
                {
                    m_NameToPrint = (Name.Split(new[] { '.' }))[0];
                    m_Method = DisplayMethod.DisplaySystime;
                }
                else if (Name.EndsWith(".d"))
                {
                    m_NameToPrint = (Name.Split(new[] { '.' }))[0];
                    m_Method = DisplayMethod.DisplayDecimal;
                }
                else if (Name.EndsWith(".macAddr"))
                {
                    m_NameToPrint = (Name.Split(new[] { '.' }))[0];
                    m_Method = DisplayMethod.DisplayMacAddress;
                }
                else if (Name.EndsWith(".funcAddr"))
                {
                    m_NameToPrint = (Name.Split(new[] { '.' }))[0];
                    m_Method = DisplayMethod.DisplayFunction;
                }
                else if (Name.EndsWith(".globalAddr"))
                {
                    m_NameToPrint = (Name.Split(new[] { '.' }))[0];
                    m_Method = DisplayMethod.DisplayGlobal;
                }
                else
                {
                    m_Method = DisplayMethod.DisplayHex;
                    m_NameToPrint = Name;
                }
            }

            // Any one-bit field is shown as a flag, whatever its suffix says.
            if (Mask == 1)
            {
                m_Method = DisplayMethod.DisplayFlag;
            }
        } //Constructor


    } //class
}
