/*
 * Rewrites an LDBG capture before parsing. It loads time-measure point numbers and their begin/end
 * pairings from sub_usniffer_time_measure.h, and reads the event id and mailbox C address from
 * other headers. It then streams the capture through TimeStampCalc and a StringBuilder, adding
 * timestamped FB2 pair events after FB1 mailbox values. Lines before the first one starting with
 * "eec" are split: text lines are copied at once, while numeric or hex lines are held back and
 * replayed after the main stream. FindNameToNum must fill the static dictionaries before
 * FindPairings runs, and CheckMailBoxLine reads them; nothing here clears them between runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using LdbgParser.FileAccess;
using Types.Extensions;
using Types.Extensions.String;

namespace LdbgParser.Parsers
{
    internal class Preprocessor
    {
        /// <summary>
        /// Start point number (five hex digits) to the end point numbers paired with it by the //@
        /// header lines; a number appears at most once per list.
        /// </summary>
        private static Dictionary<string, List<string>> Pairs = new Dictionary<string, List<string>>();
        /// <summary>
        /// End point number to the entry point number named on the same //@ line.
        /// </summary>
        private static Dictionary<string, string> FlowNumToBeginNum = new Dictionary<string, string>();
        /// <summary>
        /// Enum name from TIME_MEASURE_POINT_NAME_E to its value as five uppercase hex digits, e.g.
        /// 26 becomes 0001A.
        /// </summary>
        private static Dictionary<string, string> NameToNum = new Dictionary<string, string>();
        /// <summary>
        /// Begin point number to the end points already emitted since that number's last FB1; each
        /// new FB1 replaces the list with an empty one, so a pair is emitted at most once per
        /// begin.
        /// </summary>
        private static Dictionary<string, List<string>> BeginNumToFlowsSinceBegin = new Dictionary<string, List<string>>();

        /// <summary>
        /// Header file to the define that holds the GP2 timer address; CalcGp2Address stops at the
        /// first file that yields a match.
        /// </summary>
        private static readonly Dictionary<string, string> FileDefineWithPriority = new Dictionary<string, string>()
        {
            { "sharedTimerRegs.h", "TIM_GP2" },
            { "timersRegs.h", "TIM_GP2" },
            { "lmacTimerRegs.h", "TIM_GP2_RD" }
        };

        /// <summary>
        /// Run preprocessing, handling 2 things: 
        /// 1) Timer calculation - to know how to convert from the internal hw time (wallclk) to usec.
        /// 2) Dealing with Time measure messages we've added, and getting them into the regular LDBG input (e.g. to have it synch with time).
        /// </summary>
        /// <returns>Whether the preprocessing succeeded</returns>
        public static bool Run(LdbgParserFileReader ldbgParserFileReader, ContextConfiguration config)
        {
            string line;
            // These are defaults: GetHexValFromFile leaves them untouched when a header is absent
            // or has no matching line.
            string eventId = "F6";

            // 0x00a00018 is MBX_C register we use for parsing the lmac_probe_rsp
            string mboxCAddr = "00A00018";
            var headersPath = config.DevtracePath;
            var sep = Path.DirectorySeparatorChar;
            // GetHexValFromFile concatenates path and file name, so the trailing separator is
            // required.
            var headersFullPath = headersPath + sep.ToString();

            String timeMeasureFilePath = Path.Combine(config.DevtracePath, "sub_usniffer_time_measure.h").AlignFilePathToLongPath();
            // FindPairings resolves names through NameToNum, so this order is required; if either
            // scan fails, the run stops before the capture is read.
            if (!FindNameToNum(timeMeasureFilePath))
            {
                return false;
            }
            if (!FindPairings(timeMeasureFilePath))
            {
                return false;
            }

            // Takes the two characters after 0x on the first line that contains both the event
            // name and "=", and the eight characters after 0x on the define line.
            GetHexValFromFile(headersFullPath, "usniffer_larc.h", "USNIFFER_EVT_TIME_MEASURE", ref eventId, valLen: 2, searchConstraint: "=");
            GetHexValFromFile(headersFullPath, "hbusPeripheryRegs.h", "#define HBUS_LARC_MBX_C ", ref mboxCAddr, valLen: 8);
            var timeStampCalc = new TimeStampCalc(mboxCAddr);
            timeStampCalc.CalcGp2Address(headersFullPath, FileDefineWithPriority);

            var sb = new StringBuilder();
            var lmacProbeResps = new List<string>();

            // Reading stops at the first line starting with "eec" in any case; that line stays in
            // line and is the first one the main loop handles.
            while ((line = ldbgParserFileReader.ReadLine()) != null && !line.StartsWith("eec", StringComparison.OrdinalIgnoreCase))
            {
                // Text lines go straight to the output; numeric and hex lines are held for replay
                // after the main stream, with any hex prefix removed.
                if (!line.IsNumericString() && !line.IsHexString())
                {
                    sb.AppendLine(line);
                } 
                else if (line.IsNumericString())
                {
                    lmacProbeResps.Add(line);
                }
                else
                {
                    if(line.StartsWithHexPrefix())
                    { 
                        line = line.RemoveHexPrefix();
                    }
                    lmacProbeResps.Add(line);
                }
            }
            try
            {
                bool foundMB = false;
                // From the first "eec" line to end of input, every line (0x prefix stripped) is
                // recorded and copied. When a line is the mailbox C address, the following line is
                // read here and handed to CheckMailBoxLine, which copies it itself; the loop's own
                // ReadLine then moves past it.
                for (; line != null; line = ldbgParserFileReader.ReadLine())
                {
                    if (line.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                    {
                        line = line.Remove(0, 2);
                    }
                    CheckAddLine(ref line, ref sb, ref timeStampCalc);
                    if (line.Equals(mboxCAddr, StringComparison.OrdinalIgnoreCase))
                    {
                        line = ldbgParserFileReader.ReadLine();
                        // foundMB ends true only if the last mailbox address had no line after it,
                        // since CheckMailBoxLine returns true only for null.
                        foundMB = CheckMailBoxLine(line, ref sb, ref timeStampCalc, eventId);
                    }
                }

                // Replays the held lines in the same way as the main loop.
                int count = lmacProbeResps.Count;
                for (int i = 0; i < count; i++)
                {
                    string lineProbeRsp = lmacProbeResps[i];

                    CheckAddLine(ref lineProbeRsp, ref sb, ref timeStampCalc);
                    // When the main stream ended right after a mailbox address, the first held
                    // line is taken as that mailbox's value, and the remaining held lines are not
                    // replayed.
                    if (i == 0)
                    {
                        if (foundMB == true)
                        {
                            CheckMailBoxLine(lineProbeRsp, ref sb, ref timeStampCalc, eventId);
                            break;
                        }
                    }
                    // A held mailbox address uses the next held line as its value; an address that
                    // is the last held line is only copied.
                    if (lineProbeRsp.Equals(mboxCAddr, StringComparison.OrdinalIgnoreCase))
                    {
                        if(i+1 < count)
                        {
                            i++;
                            lineProbeRsp = lmacProbeResps[i];                         
                            CheckMailBoxLine(lineProbeRsp, ref sb, ref timeStampCalc, eventId);
                        }
                    }

                }
            }
            catch
            {
                // Nothing is saved when streaming throws, e.g. when TimeStampCalc meets a line
                // shorter than seven characters after an "eec" line.
                return false;
            }
            
            ldbgParserFileReader.SavePreprocess(sb.ToString());
            return true;
        }

        /// <summary>
        /// Every line on the main path passes through here, so the timestamp tracker sees it before
        /// it is copied.
        /// </summary>
        private static void CheckAddLine(ref string line, ref StringBuilder sb, ref TimeStampCalc timeStampCalc)
        {
            if (line.Equals("EEC59982", StringComparison.OrdinalIgnoreCase) ||
                line.Equals("EECE9982", StringComparison.OrdinalIgnoreCase))
            {
                line = "EEC70182"; //this is required due to signal miss-allignment, simple replacment is required
            }
            timeStampCalc.SaveLine(line);
            sb.AppendLine(line);
        }

        /// <summary>
        /// Handles the line read after a mailbox C address. Returns true only for null (no line
        /// followed), and false otherwise, whether or not the line started a pair.
        /// </summary>
        private static bool CheckMailBoxLine(string line, ref StringBuilder sb, ref TimeStampCalc timeStampCalc, string eventId)
        {
            if (line == null)
            {
                return true;
            }
            timeStampCalc.SaveLine(line);
            sb.AppendLine(line);
            // For an FB1 value the output gets a timestamp event, the line again, and then a
            // timestamp event plus an FB2 line for each paired end whose begin has been seen and
            // has not yet been emitted since then. Example: if a //@ line pairs entry 00001 and
            // start 00003 with end 00007, the sequence FB100001 then FB100003 emits FB200007 once;
            // a second FB100003 before another FB100001 adds nothing.
            if (line.StartsWith("FB1", StringComparison.OrdinalIgnoreCase))
            {
                // Add the pair flows even if there wasn't a beginning.
                timeStampCalc.AppendEventWithTimeStamp("EEC5", eventId, sb);
                sb.Append(line + Environment.NewLine);

                var startId = line.Remove(0, 3);
                // The reset comes before the pairing check, so an FB1 with no pairings still opens
                // a fresh window for its number.
                BeginNumToFlowsSinceBegin[startId] = new List<string>();
                if (!Pairs.ContainsKey(startId))
                {
                    // MismatchedEndWithoutBegin
                    return false;
                }
                foreach (var endId in Pairs[startId])
                {
                    var currentPairBeginEvent = FlowNumToBeginNum[endId];
                    if (BeginNumToFlowsSinceBegin.ContainsKey(currentPairBeginEvent))
                    {
                        if (!BeginNumToFlowsSinceBegin[currentPairBeginEvent].Contains(endId))
                        {
                            BeginNumToFlowsSinceBegin[currentPairBeginEvent].Add(endId);

                            // And now add the pair flow
                            timeStampCalc.AppendEventWithTimeStamp("EEC5", eventId, sb);
                            sb.Append("FB2" + endId + Environment.NewLine);
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Scans for the TIME_MEASURE_POINT_NAME_E enum and records each "NAME = value" member.
        /// Lines with fewer than three tokens, or whose value is not a decimal uint, are skipped,
        /// and a repeated name keeps its last value. A file without the enum returns true with
        /// nothing added; an unreadable file, or reaching end of file before the closing line, ends
        /// in false.
        /// </summary>
        private static bool FindNameToNum(string searchFilePath)
        {
            string currLine;
            try
            {
                using (StreamReader sr = new StreamReader(searchFilePath))
                {
                    while ((currLine = sr.ReadLine()) != null)
                    {
                        if (currLine.StartsWith("typedef enum _TIME_MEASURE_POINT_NAME_E"))
                        {
                            currLine = sr.ReadLine(); // Get past the open bracket
                            currLine = sr.ReadLine();
                            while (!currLine.StartsWith("} TIME_MEASURE_POINT_NAME_E;"))
                            {
                                currLine = currLine.TrimStart(' ');
                                currLine = currLine.TrimEnd(' ');
                                // Collapsing whitespace and dropping commas turns e.g. "  POINT_A
                                // =  26," into the tokens POINT_A, = and 26.
                                currLine = Regex.Replace(currLine, @"\s+", " ");
                                currLine = currLine.Replace(",", "");
                                var currLineParts = currLine.Split(' ');
                                if (currLineParts.Length < 3)
                                {
                                    currLine = sr.ReadLine();
                                    continue;
                                }
                                string name = currLineParts[0];
                                string num = currLineParts[2];
                                try
                                {
                                    num = uint.Parse(num).ToString("X5"); //convert number to hex, add leading "0" if necessary
                                }
                                catch
                                {
                                    currLine = sr.ReadLine();
                                    continue;
                                }

                                if (!NameToNum.ContainsKey(name))
                                {
                                    NameToNum.Add(name, "");
                                }
                                NameToNum[name] = num;
                                currLine = sr.ReadLine(); // Get use to the next line
                            }
                            break;
                        }
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Reads each line beginning with //@ as "//@ ENTRY START__TO__END", where ENTRY and START
        /// are enum names and END is a decimal number; __TO__ becomes a space, so the split yields
        /// four tokens. Lines whose names are not in NameToNum are ignored. A line with fewer than
        /// four tokens, or an END that does not parse, ends the scan with false.
        /// </summary>
        private static bool FindPairings(string searchFilePath)
        {
            try
            {
                string currLine;
                using (StreamReader sr = new StreamReader(searchFilePath))
                {
                    while ((currLine = sr.ReadLine()) != null)
                    {
                        if (currLine.StartsWith("//@"))
                        {
                            currLine = currLine.TrimStart(' ');
                            currLine = currLine.TrimEnd(' ');
                            currLine = Regex.Replace(currLine, @"__TO__", " ");
                            currLine = Regex.Replace(currLine, @"\s+", " ");

                            var currLineParts = currLine.Split(' ');
                            if (currLineParts.Length < 4)
                            {
                                throw new Exception("Failed to parse time measure pairs");
                            }
                            string startName, endName, entry; //entry = number
                            entry = currLineParts[1];
                            startName = currLineParts[2];
                            endName = currLineParts[3];

                            if (NameToNum.ContainsKey(startName) && NameToNum.ContainsKey(entry))
                            {
                                entry = NameToNum[entry];
                                startName = NameToNum[startName];
                                endName = uint.Parse(endName).ToString("X5"); //convert number to hex, add leading "0" if necessary
                                if (!Pairs.ContainsKey(startName))
                                {
                                    Pairs.Add(startName, new List<string>());
                                }
                                if (!Pairs[startName].Contains(endName))
                                {
                                    Pairs[startName].Add(endName);
                                }
                                // An end number already mapped to a different entry makes Add
                                // throw, and the scan then ends with false.
                                if (!FlowNumToBeginNum.ContainsKey(endName) || !FlowNumToBeginNum[endName].Equals(entry))
                                {
                                    FlowNumToBeginNum.Add(endName, entry);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the valLen characters after the first "0x" (case-sensitive) on the first line
        /// that contains searchString and, when given, searchConstraint. For example, "#define X
        /// 0x1234ABCD" with valLen 8 gives "1234ABCD". When the file is absent or no line matches,
        /// hexVal is left unchanged and false is returned.
        /// </summary>
        public static bool GetHexValFromFile(string path, string fileName, string searchString, ref string hexVal, int valLen = 8, string searchConstraint = "")
        {
            var searchFilePath = path + fileName;
            if (File.Exists(searchFilePath))
            {
                using (StreamReader sr = new StreamReader(searchFilePath))
                {
                    string currLine;
                    while ((currLine = sr.ReadLine()) != null)
                    {
                        if (currLine.Contains(searchString))
                        {
                            if (searchConstraint == "" || currLine.Contains(searchConstraint))
                            {
                                int valIdx = currLine.IndexOf("0x", StringComparison.Ordinal);
                                hexVal = currLine.Substring(valIdx + 2, valLen);
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }
    }
}
