using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Types.Extensions.String;

namespace LdbgParser.Parsers.DebugPrints
{
    class DebugStringsTable : IDebugStringTable
    {
        // format description: binary file -
        // each record contais 4 bytes in little indian order:
        // <char1><char2><char3><char4>
        // when char1 is equal to 0 it means this is the end of the string
        // and the next char is the start of a new string 
        // <char1><char2><char3><char4><char1><char2><char3><char4>....<0>
        // so the string is all charchters between two zero values

        private Dictionary<uint, string> m_MapAddressToRawString;

        /// <summary>
        /// With a null path the map stays null and GetDebugString throws.
        /// </summary>
        internal DebugStringsTable(string debugStringFilePath)
        {
            if (debugStringFilePath != null)
                InitStringMap(debugStringFilePath);
        }
        private void InitStringMap(string path)
        {
            m_MapAddressToRawString = new Dictionary<uint, string>();

            string uriPath = path.AlignFilePathToLongPath();

            // read all debugprints from .dat file and create strings list from the file
            StreamReader debugStringFile;
            try
            {
                debugStringFile = new StreamReader(uriPath);
            }
            catch
            {
                // If the file can't be opened the map stays empty, so every lookup returns null.
                return;
            }
            List<char> charsList = new List<char>();
            string fileLineRead = debugStringFile.ReadLine();
            while (fileLineRead != null)
            {
                // Each line is one hex word holding four characters, lowest byte first.
                uint fourCharacters = System.Convert.ToUInt32(fileLineRead, 16);
                charsList.Add((char)(fourCharacters & 0xFF));
                charsList.Add((char)((fourCharacters >> 8) & 0xFF));
                charsList.Add((char)((fourCharacters >> 16) & 0xFF));
                charsList.Add((char)((fourCharacters >> 24) & 0xFF));
                fileLineRead = debugStringFile.ReadLine();
            }

            uint address = 0;
            List<char> str = new List<char>();

            for (int i = 0; i < charsList.Count; i++)
            {
                // reached end of string
                if (charsList[i] == 0 && str.Count > 0)
                {
                    string formattedString = new string(str.ToArray());
                    //print: leave only one whitespace in consequetive 
                    formattedString = Regex.Replace(formattedString, @"\s+", " ");
                    //print: delete newline
                    formattedString = Regex.Replace(formattedString, @"\n", "");
                    // The key is the byte offset where the string starts in the table.
                    m_MapAddressToRawString.Add(address, formattedString);
                    str = new List<char>();
                    // Rounds up to the next multiple of four, since each string starts on a word
                    // boundary. Example: a terminator at i = 5 gives 8, and the loop goes on at
                    // index 8.
                    address = (uint)(((i + 3) >> 2) << 2);
                    i = (int)(address - 1);
                }
                else if (charsList[i] == 0)
                {
                    // Leading zeros move the start address on to the next word.
                    address = (uint)(((i + 3) >> 2) << 2);
                }
                else
                {
                    str.Add(charsList[i]);
                }
            }
            debugStringFile.Close();
        }

        public string GetDebugString(uint address)
        {
            string debugStrData;
            m_MapAddressToRawString.TryGetValue(address, out debugStrData);
            return debugStrData;
        }
    }
}
