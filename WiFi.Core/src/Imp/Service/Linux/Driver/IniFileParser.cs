/*
 * Reads and writes INI-style configuration files as an ordered list of key/value pairs. Section
 * headers are kept as entries with an empty value, so writing the list back puts section lines in
 * their original places. Parse drops blank lines, comment lines and any line that matches neither
 * pattern, so a read-modify-write cycle through SetValue and WriteConfToFile loses them.
 * GetValueOf and SetValue work only on the list in memory.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using WiFi.Core.Api.Service.Linux;

namespace WiFi.Core.Imp.Service.Linux.Driver
{
    internal class IniFileParser : IIniFileParser
    {
        /// <summary>
        /// A property line is text without '=' or ';', then one '=', then more such text. A ';'
        /// anywhere or a second '=' rejects the line, and so does an empty value such as "key=".
        /// </summary>
        private static readonly Regex propertyRegex = new Regex("^[^=;]+[ ]*=[ ]*[^=;]+$");
        /// <summary>
        /// On a line that passed propertyRegex, this yields exactly two runs, the key and the
        /// value, each possibly with surrounding spaces.
        /// </summary>
        private static readonly Regex propertyKeyValRegex = new Regex("[^=;]+");
        /// <summary>
        /// The whole trimmed line must be enclosed in square brackets; the brackets stay part of
        /// the stored key.
        /// </summary>
        private static readonly Regex sectionRegex = new Regex(@"^\[[^=;]+\]$");
        
        public IniFileParser()
        {
        }

        public List<KeyValuePair<string, string>> Parse(string filePath)
        {
            List<KeyValuePair<string, string>> conf = new List<KeyValuePair<string, string>>();
            if (File.Exists(filePath))
            {
                using (var sr = new StreamReader(filePath))
                {
                    string line = sr.ReadLine();
                    while (line != null)
                    {
                        line = line.Trim();
                        if (sectionRegex.IsMatch(line))
                        {
                            var sectionName = sectionRegex.Match(line).Value;
                            conf.Add(new KeyValuePair<string, string>(sectionName, string.Empty));
                        }
                        else if (propertyRegex.IsMatch(line))
                        {
                            var match = propertyKeyValRegex.Matches(line);
                            // For example, "FW_DBG_PRESET = 2" matches as "FW_DBG_PRESET " and "
                            // 2", which are stored trimmed as FW_DBG_PRESET and 2.
                            conf.Add(new KeyValuePair<string, string>(match[0].Value.Trim(), match[1].Value.Trim()));
                            
                        }
                        line = sr.ReadLine();
                    }
                }
            }
            else
            {
                // A missing file is an error rather than an empty configuration.
                throw new FileNotFoundException("File not Found: " + filePath);
            }
            
            return conf;
        }
        
        public void WriteConfToFile(List<KeyValuePair<string, string>> conf, string filePath)
        {
            // StreamWriter replaces the existing file contents, so only the entries in conf
            // remain.
            using (var sw = new StreamWriter(filePath))
            {
                foreach (KeyValuePair<string, string> line in conf)
                {
                    // An empty value marks a section header and is written as the bare key.
                    if (line.Value == string.Empty)
                    {
                        sw.WriteLine(line.Key);
                    }
                    else
                    {
                        // Written without spaces around '=', whatever spacing the source line had.
                        sw.WriteLine(line.Key + "=" + line.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the value of the first entry whose key matches exactly, or string.Empty when the
        /// key is absent. The empty result looks the same as a section header's empty value.
        /// </summary>
        public string GetValueOf(List<KeyValuePair<string, string>> conf, string key)
        {
            string value = string.Empty;
            foreach (KeyValuePair<string, string> line in conf)
            {
                if (line.Key == key)
                {
                    value = line.Value;
                    break;
                }
            }
            
            return value;
        }

        public bool SetValue(List<KeyValuePair<string, string>> conf, string key, string value)
        {
            var res = false;
            // Refuses an empty list, key or value. An empty value would make WriteConfToFile write
            // the entry as a bare key.
            if (conf.Count == 0 || key == string.Empty || value == string.Empty)
            {
                return false;
            }
    
            // Replaces every entry with this key, not only the first. A key that is absent is not
            // added, and the method then returns false.
            for (int i = 0; i < conf.Count; i++)
            {
                if (conf[i].Key == key)
                {
                    // KeyValuePair cannot be modified, so the slot receives a new pair.
                    conf[i] = new KeyValuePair<string, string>(key, value);
                    res = true;
                }
            }
            
            return res;
        }
    }
}
