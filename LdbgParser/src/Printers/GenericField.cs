/*
 * Holds one named field for output: a timestamp, a value string and, for the first three
 * constructors, a list of GenericSubField entries. Each constructor fills these from a different
 * source. Those sources are register subfield definitions, a window of compressed signal-analyzer
 * changes, the set bits of a sync word, or a plain value. Timestamp carries IgnoreDataMember, so
 * serializers that honor it leave it out.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using LdbgParser.Packets.Wifi.WifiPackets;
using LdbgParser.Parsers;

namespace LdbgParser.Printers
{
    public class GenericField
    {
        public string Name;

        [IgnoreDataMember]
        public uint Timestamp;

        public string Value;
        public List<GenericSubField> SubFields;

        public GenericField(string name, uint timeStamp, uint value, USnifferField dictField, string devTracePath)
        {
            Name = name;
            Timestamp = timeStamp;
            // Eight lowercase hex digits, e.g. 255 becomes 000000ff.
            Value = value.ToString("x8");
            SubFields = new List<GenericSubField>();
            foreach (var subfield in dictField.Subfields)
            {
                // Subfield displays are trimmed of commas and spaces and dropped when nothing is
                // left.
                var charsToTrim = new[] { ',', ' ' };
                // A conditional subfield is rendered with the value of the subfield named by
                // ConditionalOnSubfieldName; each subfield with that name adds its own entry, and
                // none is added when no name matches.
                if (subfield.IsConditionalOnOtherSubfield)
                {
                    foreach (var conditionalOn in dictField.Subfields)
                    {
                        if (conditionalOn.Name.Equals(subfield.ConditionalOnSubfieldName))
                        {
                            var trimmedSubfieldShowStr = subfield.GetSubfieldDisplayWithConditionalStatement(value, conditionalOn.GetSubfieldVal(value), devTracePath)
                                .Trim(charsToTrim);
                            if (trimmedSubfieldShowStr.Length != 0)
                            {
                                var sub = new GenericSubField(trimmedSubfieldShowStr);
                                SubFields.Add(sub);
                            }
                        }
                    }
                    continue;
                }

                var trimmedSubfieldStr = subfield.GetSubfieldDisplay(value, devTracePath).Trim(charsToTrim);
                if (trimmedSubfieldStr.Length != 0)
                {
                    var sub = new GenericSubField(trimmedSubfieldStr);
                    SubFields.Add(sub);
                }
            }
        }

        /// <summary>
        /// Turns up to four signal changes starting at signalsListIndex into subfields, e.g. 10
        /// changes with index 8 gives 2. Type 0 becomes DOWN (0), any other type UP (1), and
        /// changes whose name lookup returns null are skipped.
        /// </summary>
        internal GenericField(SignalAnalyzerCompressedDebugPacket p, string name, uint timeStamp, uint value, List<SignalAnalyzerCompressedDebugPacket.SignalChange> signalsList,
            int signalsListIndex, SignalAnalyzerNamesMap signalAnalyzerNamesMap)
        {
            Name = name;
            Timestamp = timeStamp;
            Value = value.ToString("x8");
            SubFields = new List<GenericSubField>();

            var maxCount = Math.Min(4, signalsList.Count - signalsListIndex);
            var signalListArr = signalsList.ToArray();
            for (var index = signalsListIndex; index < signalsListIndex + maxCount; index++)
            {
                int val;
                string stringValue;
                if (signalListArr[index].Type == 0)
                {
                    val = 0;
                    stringValue = "DOWN";
                }
                else
                {
                    val = 1;
                    stringValue = "UP";
                }

                var signalName = signalAnalyzerNamesMap.GetSignalName(p.Index, (signalListArr[index].GroupNumber), (signalListArr[index].SignalNumber), p.LdbgIndex);
                if(signalName != null)
                {
                    var sub = new GenericSubField(signalName, val, stringValue);
                    SubFields.Add(sub);
                }
            }
        }

        /// <summary>
        /// Adds one subfield per set bit of value, using the bit position as the signal number in
        /// the group: 0x5 yields signals 0 and 2. A null name becomes empty.
        /// </summary>
        internal GenericField(SignalAnalyzerSyncDebugPacket p, uint group, uint timeStamp, uint value, SignalAnalyzerNamesMap signalAnalyzerNamesMap)
        {
            Name = "grp" + group + "_sync";
            Timestamp = timeStamp;
            Value = value.ToString("x8");
            SubFields = new List<GenericSubField>();
            uint index = 0;
            while (value > 0)
            {
                if ((value & 1) == 1)
                {
                    var signalName = signalAnalyzerNamesMap.GetSignalName(p.Index, (group), index, p.LdbgIndex) ?? string.Empty;
                    var sub = new GenericSubField();
                    sub.FillSignalAnalyzerSyncSubField(signalName);
                    SubFields.Add(sub);
                }
                value >>= 1;
                index++;
            }
        }

        /// <summary>
        /// Value is formatted with strFormat, e.g. "x" turns 255 into ff; this and the next
        /// constructor leave SubFields null.
        /// </summary>
        public GenericField(string name, uint value, uint timeStamp, string strFormat)
        {
            Name = name;
            Value = value.ToString(strFormat);
            Timestamp = timeStamp;
        }

        public GenericField(string name, string value, uint timeStamp)
        {
            Name = name;
            Value = value;
            Timestamp = timeStamp;
        }
    }
}
