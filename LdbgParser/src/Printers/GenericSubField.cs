/*
 * Represents one decoded subfield as a name and display value, plus number, hex and text forms
 * marked IgnoreDataMember. The string constructor parses a display such as 'mode 0x3' into these
 * parts. The other constructors fill them directly for signal-analyzer entries.
 */
using System;
using System.Runtime.Serialization;

namespace LdbgParser.Printers
{
    public class GenericSubField
    {
        public string Name;
        public string FieldValue;

        [IgnoreDataMember]
        public int Value;

        [IgnoreDataMember]
        public string HexaValString;

        [IgnoreDataMember]
        public string StringValue;

        public GenericSubField()
        {
        }

        /// <summary>
        /// Name is the text before the first space and FieldValue the rest; with no space, or
        /// nothing after it, FieldValue becomes 0x1, so 'en' gets 0x1. Null or empty input throws
        /// ArgumentException.
        /// </summary>
        public GenericSubField(string sub)
        {
            if (string.IsNullOrEmpty(sub))
            {
                throw new ArgumentException();
            }

            var spaceIndex = sub.IndexOf(' ');
            if (spaceIndex == -1)
            {
                Name = sub;
                FieldValue = "0x1";
            }
            else
            {
                Name = sub.Substring(0, spaceIndex);
                var subFieldVal = sub.Substring(Name.Length + 1);

                FieldValue = !string.IsNullOrEmpty(subFieldVal) ? subFieldVal : "0x1";
            }

            FillValuesFromValueString(sub);
        }

        public GenericSubField(string name, int value, string stringValue)
        {
            Name = name;
            // Shows text and number together, e.g. UP (1).
            FieldValue = $"{stringValue} ({value})";
            Value = value;
            HexaValString = "";
            StringValue = stringValue;
        }

        public void FillSignalAnalyzerSyncSubField(string name)
        {
            Name = name;
            FieldValue = "0x1";
            Value = 1;
            HexaValString = "";
            StringValue = "0x1";
        }

        /// <summary>
        /// Works by counting single-space tokens. One token sets Value 1. With two tokens the
        /// second is read as __undefined__ (-1), hex, decimal or plain text. With three tokens the
        /// middle becomes StringValue and the parenthesized last becomes the number, e.g. 'state
        /// IDLE (0x2)' gives 2. Four or more tokens leave these fields unset.
        /// </summary>
        private void FillValuesFromValueString(string sub)
        {
            var subFieldSplitValues = new[] { " " };
            var fieldInfoSplit = sub.Split(subFieldSplitValues, StringSplitOptions.None);
            if (fieldInfoSplit.Length == 1)
            {
                Value = 1;
                HexaValString = "0x1";
                return;
            }

            if (fieldInfoSplit.Length == 2)
            {
                if (fieldInfoSplit[1].Equals("__undefined__"))
                {
                    Value = -1;
                    StringValue = fieldInfoSplit[1];
                }
                else if (fieldInfoSplit[1].StartsWith("0x"))
                {
                    Value = Convert.ToInt32(fieldInfoSplit[1], 16);
                    HexaValString = fieldInfoSplit[1];
                }
                else
                {
                    if (int.TryParse(fieldInfoSplit[1], out var value))
                    {
                        Value = value;
                        var intVal = int.Parse(fieldInfoSplit[1]);
                        HexaValString = string.Format("0x{0:x}", intVal);
                    }
                    else
                    {
                        StringValue = fieldInfoSplit[1];
                    }
                }

                return;
            }

            if (fieldInfoSplit.Length == 3)
            {
                var charsToTrim = new[] { '(', ')' };
                var trimmed = fieldInfoSplit[2].Trim(charsToTrim);
                if (trimmed.StartsWith("0x"))
                {
                    Value = Convert.ToInt32(trimmed, 16);
                    HexaValString = trimmed;
                }
                else
                {
                    Value = int.Parse(trimmed);
                    HexaValString = $"0x{Value:x}";
                }

                StringValue = fieldInfoSplit[1];
            }
        }
    }
}
