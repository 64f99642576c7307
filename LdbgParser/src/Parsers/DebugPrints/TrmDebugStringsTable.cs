/*
 * Loads a text list of number,text lines into a dictionary keyed by the number and answers lookups
 * from it. Lines without a comma or whose part before the comma is not numeric are skipped, and
 * the text after the first comma keeps any further commas.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Types.Extensions.String;

namespace LdbgParser.Parsers.DebugPrints
{
    class TrmDebugStringsTable : IDebugStringTable
    {
        private Dictionary<uint, string> m_MapAddressToRawTrmString;
        private bool m_TrmMapInitialized = false;

        internal TrmDebugStringsTable(string trmStringFilePath)
        {
            InitTrmStringMap(trmStringFilePath);
        }

        private void InitTrmStringMap(string path)
        {
            // Guards against a second load filling the map again.
            if (m_TrmMapInitialized)
            {
                return;
            }
            m_TrmMapInitialized = true;
            m_MapAddressToRawTrmString = new Dictionary<uint, string>();

            string uriPath = path.AlignFilePathToLongPath();
            try
            {
                // e.g. 1740,"\nText" to { key=1740, value = "\nText" }
                foreach (var line in File.ReadAllLines(uriPath))
                {
                    int comaIndex = line.IndexOf(",", StringComparison.InvariantCultureIgnoreCase);

                    if (comaIndex < 0)
                    {
                        continue;//skip no coma line
                    }

                    var str = line.Substring(0, comaIndex);
                    if (!str.IsNumericString())
                    {
                        continue;
                    }

                    // Trim strips quote characters from both ends only; quotes inside the text
                    // stay.
                    var trimmedString = line.Substring(comaIndex + 1).Trim('"');
                    // Assigning by index lets a repeated number replace the earlier text instead
                    // of throwing.
                    m_MapAddressToRawTrmString[UInt32.Parse(str)] = trimmedString;
                }

            }
            catch
            {
            }
        }

        public string GetDebugString(uint address)
        {
            string debugStrData;

            // Returns null for a number that is not in the map.
            m_MapAddressToRawTrmString.TryGetValue(address, out debugStrData);
            return debugStrData;
        }
    }
}
