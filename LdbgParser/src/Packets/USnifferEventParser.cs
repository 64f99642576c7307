/*
 * Builds a map from event id to event structure by scanning header-style parse files for marker
 * comments. Init first gathers include names from the SUB_DEFS section of the main file. The
 * special includes then get only GlobalParse, which fills the name-to-body table. After that the
 * main file and the remaining includes each get three passes: GlobalParse, ProcessEventStructures
 * and ProcessEventIds, each on a fresh StreamReader that rescans from the top for its own markers.
 * GlobalParse must come before ProcessEventStructures, because field ranks are resolved against
 * the bodies it stores. Finally ids and structures are joined by event name into
 * MapEventIdToStructure, which GetEventName and the packet classes read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using LdbgParser.Parsers;
using LdbgParser.Parsers.DebugPrints;
using Types.Extensions.String;

namespace LdbgParser.Packets
{
    public class USnifferEventParser
    {
        /// <summary>
        /// Filled by ProcessEventIds from every file parsed; a repeated id keeps the first name
        /// seen, because the failing Add is swallowed.
        /// </summary>
        private Dictionary<uint, string>                    m_MapEventIdToName;
        /// <summary>
        /// Filled by ProcessEventStructures; this Add is not guarded, so a structure name defined
        /// twice across the parsed files makes Add throw out of Init.
        /// </summary>
        private Dictionary<string, USnifferEventStructure>  m_MapEventNameToStructure;
        /// <summary>
        /// Assigned only at the end of Init, so it stays unassigned if the main parse file cannot
        /// be opened; it holds only ids whose name also has a parsed structure.
        /// </summary>
        public Dictionary<uint, USnifferEventStructure>     MapEventIdToStructure;
        /// <summary>
        /// Maps a global parse name to its body text; because Add throws on a repeat and the throw
        /// is swallowed, the earliest file parsed wins, and the special includes are parsed before
        /// the main file.
        /// </summary>
        private Dictionary<string, string>                  m_MapParseNameToParseBody;
        /// <summary>
        /// Init sets at most one of this and TrmDebugPrintsTable: the TRM table when trmStringsFile
        /// is given, otherwise this one when debugStringsFileName is given.
        /// </summary>
        internal IDebugStringTable   DebugPrintsTable;
        internal IDebugStringTable   TrmDebugPrintsTable;
        public bool PrintShortVersion;

        private void GlobalParse( StreamReader reader )
        {
            string line;
            try
            {
                // A failure reading the first line ends the method without scanning.
                line = reader.ReadLine();
            }
            catch
            {
                return;
            }
            
            while (line != null && !Regex.IsMatch(line, "//@GLOBAL_PARSE_START"))
            {
                line = reader.ReadLine();
            }

            while (line != null && !Regex.IsMatch(line, "//@GLOBAL_PARSE_END"))
            {
                var match = Regex.Match(line, @"^\s*//\s*@\s*(\S+)\s*:\s*(.*)");
                if (match.Success)
                {
                    var keyName = match.Groups[1].Value;
                    var keyValue = match.Groups[2].Value;
                    // The body captured from the first line keeps its trailing backslash; only the
                    // continuation lines are cut before theirs.
                    var isMulti = Regex.IsMatch(line, @"(.*)\\\s*$");
                    while (isMulti)
                    {
                        line = reader.ReadLine();
                        match = Regex.Match(line, @"(.*)\\\s*$");
                        if (match.Success)
                        {
                            keyValue += " " + match.Groups[1].Value;
                        }
                        else
                        {
                            keyValue += " " + line;
                            isMulti = false;
                        }
                    }
                    // try to add rank. if we already have it skip
                    try
                    {
                        // Because the special includes are parsed before the main file, their
                        // definitions take precedence when a name repeats.
                        m_MapParseNameToParseBody.Add(keyName, keyValue);
                    }
                    catch
                    {
                    }
                }
                else
                {
                    // try to find global enum
                    match = Regex.Match(line, @"^\s*//\s*@\s*global_enum\s+(\S+)\s*:\s*(.*)");
                    if (match.Success)
                    {
                        // Continuation lines of a global enum are concatenated with no separator,
                        // unlike the ranks above, and the whole text goes to
                        // ParserGlobals.StoreGlobalEnum.
                        var keyValue = match.Groups[2].Value ?? "";
                        while (line.EndsWith("\\"))
                        {
                            line = reader.ReadLine();
                            keyValue += line;
                        }
                        ParserGlobals.StoreGlobalEnum(match.Groups[1].Value, keyValue);
                    }
                }
                line = reader.ReadLine();
            }

            reader.Close();
        }

        private void ProcessEventStructures( StreamReader reader )
        {
            string line = reader.ReadLine();
            while (line != null && !Regex.IsMatch(line, "//@EVENT_STRUCT_START"))
            {
                line = reader.ReadLine();
            }

            while (line != null && !Regex.IsMatch(line, "//@EVENT_STRUCT_END"))
            {
                while (line != null && !Regex.IsMatch(line, "typedef\\s+struct"))
                {
                    line = reader.ReadLine();
                }

                var structure = new USnifferEventStructure();
                // Collects field lines until the closing brace line, the one that names the type
                // with an _S suffix.
                while (line != null && !Regex.IsMatch(line, @"^\s*\}\s*(.*[EVT|evt]_\S+)_[S|s]\s*;\s*(.*)$"))
                {
                    // Only fields declared as U32 or UINT32 are recorded; any other line inside
                    // the block is skipped.
                    var match = Regex.Match(line, "^\\s*U(INT)?32\\s+(\\S+)\\s*;\\s*(.*)");
                    if (match.Success)
                    {
                        var fieldName = match.Groups[2].Value;
                        var rank = match.Groups[3].Value;

                        // Check if the rank is a precompiler variable
                        var key = rank.Replace('@', ' ');

                        // remove comment, if exists, after the '@' symbol
                        key = key.Replace('/', ' ').Trim();

                        // Check if key is in the map
                        string keyValue;
                        if (m_MapParseNameToParseBody.TryGetValue(key, out keyValue))
                        {
                            // if so, replace the rank and value accordingly
                            structure.AddField(fieldName, "//@" + keyValue);
                        }
                        else
                        {
                            structure.AddField(fieldName, rank);
                        }
                    }

                    line = reader.ReadLine();
                }

                // parse struct name in case it does exists
                if (line != null)
                {
                    // The name is the text between "EVT_" and "_S;", and whatever follows the
                    // semicolon becomes an attribute; a closing line without that exact form
                    // leaves the structure unregistered.
                    var match = Regex.Match(line, "^.*EVT_(.*)_S;(.*)");
                    if (match.Success)
                    {
                        structure.Name = match.Groups[1].Value;
                        structure.AddAttribute(match.Groups[2].Value);
                        m_MapEventNameToStructure.Add(structure.Name, structure);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the EVENT_ID section and maps enum entries such as " EVT_RX_DONE = 0x1A," to id 26
        /// and name "RX_DONE". The line must begin with a whitespace character. Any "//" between
        /// that character and EVT_ marks the entry as commented out, so it is ignored.
        /// </summary>
        private void ProcessEventIds( StreamReader reader )
        {
            string line = reader.ReadLine();
            while (line != null && !Regex.IsMatch(line, "//@EVENT_ID_START"))
            {
                line = reader.ReadLine();
            }

            while (line != null && !Regex.IsMatch(line, "//@EVENT_ID_END"))
            {
                var match = Regex.Match(line, "^\\s(.*)EVT_(\\w*)\\s*=\\s*0x([\\da-fA-F]*),");
                if (match.Success)
                {
                    var linePrefix = match.Groups[1].Value;
                    if (!linePrefix.Contains("//"))
                    {
                        var eventName = match.Groups[2].Value;
                        var enumId    = Convert.ToUInt32(match.Groups[3].Value.ToString(), 16);
                        try
                        {
                            // A repeated id throws inside Add; the exception is swallowed, so the
                            // first name seen for an id is kept.
                            m_MapEventIdToName.Add(enumId, eventName);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                line = reader.ReadLine();
            }
        }

        /// <summary>
        /// Every file name is resolved under config.DevtracePath and aligned for long paths.
        /// Processing order decides which definition wins: the special includes first, then the
        /// main file, then the other includes, and last the join of ids to structures.
        /// </summary>
        public void Init( string mainParseFile, string debugStringsFileName, ContextConfiguration config, string trmStringsFile = null, IEnumerable<string> additionalIncludeFiles = null)
        {
            var parseFilePath =
                StringExtensions.AlignFilePathToLongPath(Path.Combine(config.DevtracePath, mainParseFile));

            m_MapEventIdToName = new Dictionary<uint, string>();
            m_MapParseNameToParseBody = new Dictionary<string, string>();
            m_MapEventNameToStructure = new Dictionary<string, USnifferEventStructure>();
            var subIncludeFile        = new List<string>();
            // Extra include files are kept only if the name is non-empty and the file exists; they
            // are processed together with the SUB_DEFS includes after the main file.
            var subDefIncludeFiles =
                additionalIncludeFiles == null
                    ? new List<string>()
                    : additionalIncludeFiles.Where(file => { return !string.IsNullOrEmpty(file) && File.Exists(StringExtensions.AlignFilePathToLongPath(Path.Combine(config.DevtracePath, file))); }).ToList();

            if (trmStringsFile != null)
            {
                TrmDebugPrintsTable = new TrmDebugStringsTable(Path.Combine(config.DevtracePath, trmStringsFile));
            }
            else if (debugStringsFileName != null)
            {
                DebugPrintsTable = new DebugStringsTable(Path.Combine(config.DevtracePath, debugStringsFileName));
            }

            StreamReader reader;
            string line;
            //Process all SUB_DEFS first
            try
            {
                // If the main parse file cannot be opened, Init returns here with the tables empty
                // and MapEventIdToStructure unassigned.
                reader = new StreamReader(parseFilePath);
                line = reader.ReadLine();
            }
            catch
            {
                return;
            }

            while (line != null && !Regex.IsMatch(line, "//@\\s*SUB_DEFS_INCLUDE_START"))
            {
                line = reader.ReadLine();
            }

            while (line != null && !Regex.IsMatch(line, "//@\\s*SUB_DEFS_INCLUDE_END"))
            {
                var match = Regex.Match(line, @"^#include (\S*)");
                if (match.Success)
                {
                    // For "#include \"foo.h\"" the token is "\"foo.h\"". Removing the first
                    // character and trimming quotes yields foo.h.
                    var file = match.Groups[1].Value.Remove(0, 1);
                    file = file.TrimStart('"');
                    file = file.TrimEnd('"');
                    //If hw_dependent_usniffer_types include later
                    if (file.Equals("hw_dependent_usniffer_types.h"))
                    {
                        // This header gets only the global parse pass, and it runs before the main
                        // file.
                        subIncludeFile.Add(file);
                    }
                    else
                    {
                        subDefIncludeFiles.Add(file);
                    }
                }

                line = reader.ReadLine();
            }

            reader.Close();

            // always include sub_usniffer_auto_gen.h if exists
            var subUsnifferAutoGenFile = Path.Combine(config.DevtracePath, "sub_usniffer_auto_gen.h");
            if (File.Exists(subUsnifferAutoGenFile))
            {
                // Like the header above, it contributes only global parse definitions, read before
                // the main file.
                subIncludeFile.Add("sub_usniffer_auto_gen.h");
            }

            foreach (var subIncludeFileName in subIncludeFile)
            {
                var file = Path.Combine(config.DevtracePath, subIncludeFileName);
                file = StringExtensions.AlignFilePathToLongPath(file);

                // Running these first makes their names available when ranks in the main file's
                // structures are resolved.
                GlobalParse(new StreamReader(file));
            }
            //Process current parse file
            GlobalParse(new StreamReader(parseFilePath));
            ProcessEventStructures(new StreamReader(parseFilePath));
            ProcessEventIds(new StreamReader(parseFilePath));

            //process includes
            foreach (var subParseFile in subDefIncludeFiles.Distinct())
            {
                string file = Path.Combine(config.DevtracePath, subParseFile);
                file = StringExtensions.AlignFilePathToLongPath(file);
                GlobalParse(new StreamReader(file));
                ProcessEventStructures(new StreamReader(file));
                ProcessEventIds(new StreamReader(file));
            }

            // Map defs to names
            MapEventIdToStructure = new Dictionary<uint, USnifferEventStructure>();
            // Ids whose name has no parsed structure are left out, and several ids may point at
            // one shared structure.
            foreach (var item in m_MapEventIdToName)
            {
                var name = item.Value;
                var id   = item.Key;
                USnifferEventStructure structure;
                if (m_MapEventNameToStructure.TryGetValue(name, out structure))
                {
                    MapEventIdToStructure.Add(id, structure);
                }
            }
        }

        /// <summary>
        /// Returns null when the packet's EventId has no mapped structure.
        /// </summary>
        internal string GetEventName( DebugPacket p )
        {
            USnifferEventStructure structure;
            MapEventIdToStructure.TryGetValue(p.EventId, out structure);
            // if we didn't find the structure we won't print most of the information so don't even try

            if (structure == null)
            {
                return null;
            }
            return structure.Name;
        }
    }
}
