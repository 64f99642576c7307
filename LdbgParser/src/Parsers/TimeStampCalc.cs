/*
 * Tracks the latest timer readings seen in a line stream so that injected events can carry a
 * timestamp. SaveLine must see every line in order. It keeps the last five lines in a ring and
 * uses the line before the current one to decide whether the current line is the GP2 timer value
 * or the timestamp after an eec event; it also notes when a mailbox C address arrives.
 * AppendEventWithTimeStamp then writes an event line and, when a reading is known, writes the
 * reading on the next line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LdbgParser.Parsers
{
    class TimeStampCalc
    {
        private int m_LastLinesIndex;
        private string m_MboxCAddr;
        private string m_TimGp2Addr = "00A0206C";
        private string m_TimGp2Val = "";
        private string m_TimGp2Mbx = ""; 
        private string m_LastTs = "";
        
        /// <summary>
        /// Ring of the last five lines, seeded with "0". m_LastLinesIndex is the next slot to write
        /// and m_PrevLastIndex is the slot of the latest line, so the first SaveLine compares
        /// against a seed.
        /// </summary>
        private string[] m_LastLines = { "0", "0", "0", "0", "0" };
        private int m_PrevLastIndex = 4;

        internal TimeStampCalc(string mboxCAddr)
        {
            m_MboxCAddr = mboxCAddr;
        }

        /// <summary>
        /// Overwrites the built-in GP2 address only when a listed header defines it; the first
        /// match ends the search.
        /// </summary>
        internal void CalcGp2Address(string path, Dictionary<string, string> fileDefinePriorityDict)
        {
            foreach (var kvp in fileDefinePriorityDict)
            {
                var searchString = "#define " + kvp.Value + " ";
                if (Preprocessor.GetHexValFromFile(path, kvp.Key, searchString, ref m_TimGp2Addr))
                {
                    return;
                }
            }
        }

        internal void SaveLine(string line)
        {
            if (m_LastLines[m_PrevLastIndex].Equals(m_TimGp2Addr, StringComparison.OrdinalIgnoreCase))
            {
                m_TimGp2Val = line;
            }
            else if (line.Equals(m_MboxCAddr, StringComparison.OrdinalIgnoreCase))
            {
                // On a mailbox address, the reading taken is the line saved right after one
                // containing eece0b8 in the ring (the next slot, wrapping at five); without such a
                // line, the last eec timestamp is used.
                int time_reg_line = Array.FindIndex(m_LastLines, l => l.ToLower().Contains("eece0b8"));

                if (time_reg_line != -1)
                {
                    m_TimGp2Mbx = m_LastLines[(time_reg_line + 1) % 5];
                }
                else
                {
                    m_TimGp2Mbx = m_LastTs;
                }
            }
            else if (m_LastLines[m_PrevLastIndex].StartsWith("eec", StringComparison.OrdinalIgnoreCase))
            {
                // The seventh character of the previous eec line is read as a hex digit, and 8 to
                // F mark the current line as its timestamp; after EEC59982, for example, the next
                // line is kept. A previous line shorter than seven characters, or with a non-hex
                // digit there, throws.
                if (Convert.ToUInt32(m_LastLines[m_PrevLastIndex][6].ToString(), 16) >= 8)
                {
                    m_LastTs = line;
                }
            }

            m_LastLines[m_LastLinesIndex] = line;
            m_PrevLastIndex = m_LastLinesIndex;
            m_LastLinesIndex = (m_LastLinesIndex + 1) % 5;
        }

        /// <summary>
        /// The GP2 value takes precedence over the mailbox value, and both stay set once found.
        /// With prefix EEC5 and id F6, this writes EEC5F682 followed by the value, or EEC5F601
        /// alone when no value is known; the flag lands at character index 6, the same position
        /// SaveLine tests.
        /// </summary>
        internal void AppendEventWithTimeStamp(string eventPrefix, string eventId, StringBuilder sb)
        {
            string gp2Val = "";
            if (m_TimGp2Val != "")
            {
                gp2Val = m_TimGp2Val;
            }
            else if (m_TimGp2Mbx != "")
            {
                gp2Val = m_TimGp2Mbx;
            }

            string ts_flag = "0";
            string valid = "1";
            if (gp2Val != "")
            {
                ts_flag = "8";
                valid = "2";
            }

            sb.Append(eventPrefix + eventId + ts_flag + valid + Environment.NewLine);

            if (gp2Val != "")
            {
                sb.Append(gp2Val + Environment.NewLine);
            }   
        }
    }
}
