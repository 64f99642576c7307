/*
 * Decodes 32-bit logger headers into message, group and severity names. The lookup tables come
 * from usniffer_mfu_logger.h in the configured devtrace folder. One reader makes a single forward
 * pass over that file: the severity enum, then the message enum, then the group enum, each scan
 * starting where the last one stopped. So the three enums must appear in that order, or the later
 * tables stay empty. A header holds the message id in bits 0–19, the parameter count in bits
 * 20–23, the group in bits 24–29 and the severity in bits 30–31.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using LdbgParser.Printers;

namespace LdbgParser.Parsers {
    public class MfuartLoggerParser {
        /// <summary>
        /// These four masks split the header into fields that do not overlap.
        /// </summary>
        private uint m_MsgIdMask = 0x000fffff;
        private uint m_ParamNumMask = 0x00f00000;
        private uint m_LogGroupIdMask = 0x3f000000;
        private uint m_SeverityIdMask = 0xc0000000;
        /// <summary>
        /// Filled by the constructor. The getters assume these tables exist.
        /// </summary>
        public Dictionary<uint, string> MapMsgIdToName;
        public Dictionary<uint, string> MapLogGroupIdToName;
        public Dictionary<uint, string> MapSeverityIdToName;

        private void MapMfuartLogger(string filepath) {
            using (StreamReader reader = new StreamReader(filepath)) {
                MapSeverity(reader);
                MapMsg(reader);
                MapLogGroups(reader);
            }
        }

        private void MapSeverity(StreamReader reader) {
            MapSeverityIdToName = new Dictionary<uint, string>();
            var line = reader.ReadLine();
            // Skips ahead to the enum's typedef line. If it is never found, the reader reaches the
            // end and the later sections find nothing too.
            while ((line != null) && !Regex.IsMatch(line, "typedef enum _en_log_severity")) {
                line = reader.ReadLine();
            }

            while ((line != null) && !Regex.IsMatch(line, "EN_LOG_SEVERITY;")) {
                // An entry must start with exactly one whitespace character and have the form
                // "LOG_SEV_NAME = 0xHEX,". A prefix containing "//" marks a commented-out entry.
                // For example "\tLOG_SEV_WARN = 0x1," is stored as key 1 with the name "WARN".
                Match matchObj = Regex.Match(line, @"^\s(.*)LOG_SEV_(\w*)\s*=\s*0x([\da-fA-F]*),");
                if (matchObj.Success && !matchObj.Groups[1].Value.Contains("//")) {
                    var val = matchObj.Groups[2].Value;
                    var key = Convert.ToUInt32(matchObj.Groups[3].Value.ToString(), 16);
                    // If two names share a value, the first name is kept and the exception from
                    // the duplicate Add is dropped.
                    try {
                        MapSeverityIdToName.Add(key, val);
                    }
                    catch (Exception) {
                    }
                }

                line = reader.ReadLine();
            }
        }

        private void MapMsg(StreamReader reader) {
            MapMsgIdToName = new Dictionary<uint, string>();
            // Reading goes on from the line after the severity enum's closing line. It does not go
            // back to the start of the file.
            var line = reader.ReadLine();
            while ((line != null) && !Regex.IsMatch(line, "typedef enum _en_log_msg")) {
                line = reader.ReadLine();
            }

            while ((line != null) && !Regex.IsMatch(line, "EN_LOG_MSG;")) {
                // Same entry rules as the severity enum, with the LOG_MSG_ prefix.
                Match matchObj = Regex.Match(line, @"^\s(.*)LOG_MSG_(\w*)\s*=\s*0x([\da-fA-F]*),");
                if (matchObj.Success && !matchObj.Groups[1].Value.Contains("//")) {
                    var val = matchObj.Groups[2].Value;
                    var key = Convert.ToUInt32(matchObj.Groups[3].Value.ToString(), 16);
                    try {
                        MapMsgIdToName.Add(key, val);
                    }
                    catch (Exception) {
                    }
                }

                line = reader.ReadLine();
            }
        }

        private void MapLogGroups(StreamReader reader) {
            MapLogGroupIdToName = new Dictionary<uint, string>();
            var line = reader.ReadLine();
            while ((line != null) && !Regex.IsMatch(line, "typedef enum _en_log_groups")) {
                line = reader.ReadLine();
            }

            while ((line != null) && !Regex.IsMatch(line, "EN_LOG_GROUPS;")) {
                // Same entry rules again, with the LOG_GROUP_ prefix.
                Match matchObj = Regex.Match(line, @"^\s(.*)LOG_GROUP_(\w*)\s*=\s*0x([\da-fA-F]*),");
                if (matchObj.Success && !matchObj.Groups[1].Value.Contains("//")) {
                    var val = matchObj.Groups[2].Value;
                    var key = Convert.ToUInt32(matchObj.Groups[3].Value.ToString(), 16);
                    try {
                        MapLogGroupIdToName.Add(key, val);
                    }
                    catch (Exception) {
                    }
                }

                line = reader.ReadLine();
            }
        }

        private void Init(ContextConfiguration config) {
            MapMfuartLogger(Path.Combine(config.DevtracePath, "usniffer_mfu_logger.h"));
        }

        public MfuartLoggerParser(ContextConfiguration config) {
            // On a new instance the map is always null, so each construction reads the header
            // file.
            if (MapMsgIdToName == null) {
                Init(config);
            }
        }

        public string GetMessage(uint header) {
            string message = null;
            // For example header 0x4A300005 gives message 5, parameter count 3, group 0x0A and
            // severity 1.
            uint index = header & m_MsgIdMask;
            MapMsgIdToName.TryGetValue(index, out message);
            return message;
        }

        public uint GetParamNum(uint header) {
            // Always in the range 0..15.
            return (header & m_ParamNumMask) >> 20;
        }

        public string GetLogGroup(uint header) {
            string group = null;
            // Group index in the range 0..63. It gives null if the header file did not list it.
            uint index = (header & m_LogGroupIdMask) >> 24;
            MapLogGroupIdToName.TryGetValue(index, out group);
            return group;
        }

        public string GetSeverity(uint header) {
            string severity = null;
            // Severity index in the range 0..3.
            uint index = (header & m_SeverityIdMask) >> 30;
            MapSeverityIdToName.TryGetValue(index, out severity);
            return severity;
        }
    }
}
