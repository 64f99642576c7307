/*
 * Builds lookup tables from analyzer signal positions to signal names, one table for LDBG1 and one
 * for LDBG2, by parsing numbered enum members out of the analyzer headers under DevtracePath. Keys
 * are (analyzer index, group number, signal number). The constructor fills both tables, plus a
 * rename table taken from the //@signal_mapping block in usniffer_larc.h. GetSignalName looks a
 * position up in the table chosen by ldbg, then swaps the name for its mapped one when a rename
 * exists. A missing or unreadable header leaves its part of the tables empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Types.Extensions.String;

namespace LdbgParser.Parsers
{
    public class SignalAnalyzerNamesMap
    {
        /// <summary>
        /// Filled from the headers without the _ldbg2 suffix; GetSignalName uses this table for
        /// every ldbg value other than 2.
        /// </summary>
        private Dictionary<Tuple<uint, uint, uint>, string> MapToSignalNameLdbg1;
        private Dictionary<Tuple<uint, uint, uint>, string> MapToSignalNameLdbg2;

        private void UpdateMapForAnalyzerIndex(uint curIndex, string filePath, int numOfGroups, int ldbg = 1)
        {
            if (!File.Exists(filePath = filePath.AlignFilePathToLongPath()))
            {
                return;
            }
            StreamReader sr;
            try
            {
                sr = new StreamReader(filePath);
            }
            catch
            {
                return;
            }
            string currLine;
            if (!ReadNextLine(sr, out currLine))
            {
                return;
            }
            while (currLine != null && !currLine.Contains("@GLOBAL_PARSE_START"))
            {
                if (!ReadNextLine(sr, out currLine))
                {
                    return;
                }
            }
            for (uint i = 0; i < numOfGroups; i++)
            {
                while (currLine != null && !Regex.IsMatch(currLine, "@ global_enum.*analyzer_grp"))
                {
                    if (!ReadNextLine(sr, out currLine))
                    {
                        return;
                    }
                }

                // Skip the typedef enum {
                if (!ReadNextLine(sr, out currLine))
                {
                    return;
                }
                for (uint enumIndex = 0; enumIndex < 32; ++enumIndex)
                {
                    Match match = Regex.Match(currLine, @"^\s*(\d+)\s*(\S*)");

                    if (!match.Success)
                    {
                        break;
                    }
                    var key = new Tuple<uint, uint, uint>(curIndex, i, Convert.ToUInt32(match.Groups[1].Value));
                    // The comma is stripped because \S* also takes it, so "3 sig_x," stores sig_x
                    // under number 3.
                    string sigName = match.Groups[2].Value.Replace(",", "");

                    if (ldbg == 2) { MapToSignalNameLdbg2.Add(key, sigName); }
                    else { MapToSignalNameLdbg1.Add(key, sigName); }

                    if (!ReadNextLine(sr, out currLine))
                    {
                        return;
                    }
                    if (currLine.Contains("dummy31"))
                    {
                        break; //do not look for second enum
                    }
                }
                // For analyzer 5, the extra increment plus the loop's own one moves i from 2 to 4,
                // so its six-group limit gives five passes storing groups 0, 1, 2, 4 and 5.
                if (curIndex == 5 && i == 2)
                {
                    i++;
                }
            }
            sr.Close();

        }

        /// <summary>
        /// Returns false and closes the reader once the stream is exhausted, so callers that return
        /// on false need not close it; curLine is then empty.
        /// </summary>
        private bool ReadNextLine(StreamReader r, out string curLine)
        {
            curLine = string.Empty;
            if (!r.EndOfStream)
            {
                curLine = r.ReadLine();
            }
            else
            {
                r.Close();
                return false;
            }
            return true;
        }

        /// <summary>
        /// InitSignalMapping runs first. Analyzers 1 to 6 use eight groups, except the RDBG header
        /// (index 5), which uses six; LDBG2 has headers for indexes 1 to 3 only.
        /// </summary>
        void InitMap(ContextConfiguration config)
        {
            MapToSignalNameLdbg1 = new Dictionary<Tuple<uint, uint, uint>, string>();
            MapToSignalNameLdbg2 = new Dictionary<Tuple<uint, uint, uint>, string>();

            // There might be a mapping file, that might map names, like ccbl_pmctrl_to_sw0 (as defined in verilog) to SW0 (which is the desired name for the output
            // file). 
            InitSignalMapping(config);
            string analyzerPath = Path.Combine(config.DevtracePath, "usniffer_analyzer.h");
            UpdateMapForAnalyzerIndex(1, analyzerPath, 8);
            string analyzerPath2 = Path.Combine(config.DevtracePath, "usniffer_analyzer2.h");
            UpdateMapForAnalyzerIndex(2, analyzerPath2, 8);
            string analyzerPath3 = Path.Combine(config.DevtracePath, "usniffer_analyzer3.h");
            UpdateMapForAnalyzerIndex(3, analyzerPath3, 8);
            string analyzerPath4 = Path.Combine(config.DevtracePath, "usniffer_analyzer4.h");
            UpdateMapForAnalyzerIndex(4, analyzerPath4, 8);
            string analyzerPath5 = Path.Combine(config.DevtracePath, "usniffer_analyzer_rdbg.h");
            UpdateMapForAnalyzerIndex(5, analyzerPath5, 6);
            string analyzerPath6 = Path.Combine(config.DevtracePath, "usniffer_sw_analyzer.h");
            UpdateMapForAnalyzerIndex(6, analyzerPath6, 8);

            //LDBG2
            analyzerPath = Path.Combine(config.DevtracePath, "usniffer_analyzer_ldbg2.h");
            UpdateMapForAnalyzerIndex(1, analyzerPath, 8, 2);
            analyzerPath2 = Path.Combine(config.DevtracePath, "usniffer_analyzer2_ldbg2.h");
            UpdateMapForAnalyzerIndex(2, analyzerPath2, 8, 2);
            analyzerPath3 = Path.Combine(config.DevtracePath, "usniffer_analyzer3_ldbg2.h");
            UpdateMapForAnalyzerIndex(3, analyzerPath3, 8, 2);
        }

        /// <summary>
        /// Signal name from the analyzer headers to its output name; the first entry for a name
        /// wins.
        /// </summary>
        private Dictionary<String, String> SignalMapping = new Dictionary<String, String>();
        
        /// <summary>
        /// Get signal mapping file. For each line (key:value) it will rename signal named key to signal named value.
        /// </summary>
        private void InitSignalMapping(ContextConfiguration config)
        {
            // Reads the lines after the //@signal_mapping marker up to and including a blank line,
            // keeping those that match "key : value". A missing file or marker leaves the table
            // empty. The marker line is not blank, so the loop reads at least the line after it.
            StreamReader sr;
            try
            {
                sr = new StreamReader(Path.Combine(config.DevtracePath, "usniffer_larc.h").AlignFilePathToLongPath());
            }
            catch
            {
                return;
            }
            string currLine = string.Empty;
            if (!ReadNextLine(sr, out currLine))
            {
                return;
            }
            while (currLine != null && !currLine.Contains("//@signal_mapping"))
            {
                if (!ReadNextLine(sr, out currLine))
                {
                    return;
                }
            }
            while(!string.IsNullOrWhiteSpace(currLine))
            {
                if (!ReadNextLine(sr, out currLine))
                {
                    return;
                }
                Match match = System.Text.RegularExpressions.Regex.Match(currLine, @"\s*(\S+)\s*:\s*(\S+)\s*");

                if (match.Success)
                {
                    var curr = match.Groups[1].Value;
                    var mapped = match.Groups[2].Value;
                    if (!SignalMapping.ContainsKey(curr))
                    {
                        SignalMapping.Add(curr, mapped);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the position is unknown; ldbg 2 picks the LDBG2 table and any other
        /// value the LDBG1 table.
        /// </summary>
        internal string GetSignalName(uint analyzerIndex, uint groupNum, uint signalIndex, uint ldbg)
        {
            Tuple<uint, uint, uint> tuple = new Tuple<uint, uint, uint>(analyzerIndex, groupNum, signalIndex);
            string signalName;
            if (ldbg == 2) { MapToSignalNameLdbg2.TryGetValue(tuple, out signalName); }
            else { MapToSignalNameLdbg1.TryGetValue(tuple, out signalName); }
            if (!string.IsNullOrEmpty(signalName) && SignalMapping.ContainsKey(signalName))
            {
                return SignalMapping[signalName];
            }
            return signalName;
        }

        internal SignalAnalyzerNamesMap(ContextConfiguration config)
        {
            InitMap(config);
        }
    }
}
