/*
 * Describes one bit field of a peripheral register, parsed from text of the form "msb:lsb name",
 * and formats that field's value out of a register value.
 */
using System;
using System.Text.RegularExpressions;

namespace LdbgParser.Printers
{
    public class PeriphRegSubfield
    {
        public string Name;
        public int Mask;
        public int Lsb;

        public PeriphRegSubfield(string parseItem)
        {
            // If the text does not match, Name stays null and Mask and Lsb stay 0.
            Match match = Regex.Match(parseItem, @"^\s*(\d+)\s*:(\d+)\s+(\S+)\s*$");
            if (match.Success)
            {
                Name = match.Groups[3].Value;
                int msb = Convert.ToInt32(match.Groups[1].Value);
                Lsb = Convert.ToInt32(match.Groups[2].Value);
                // Mask has msb-lsb+1 ones: "7:4 MODE" gives (1<<3)|7 = 0xF.
                Mask = (1 << (msb - Lsb)) | ((1 << (msb - Lsb)) - 1);
            }
        }

        public string GetDisplay(uint val, bool ignoreEmpty = true)
        {
            var fieldValue = (val >> Lsb) & Mask;
            // A zero single-bit field is omitted, but wider fields print even when zero; each
            // entry ends in a comma that callers split on.
            if (ignoreEmpty && fieldValue == 0 && Mask == 1)
            {
                return string.Empty;
            }

            return Name + " 0x" + fieldValue.ToString("x") + ",";
        }
    }
}
