/*
 * Stores one configuration row per MAC address in a comma-separated file. The first field of each
 * row is the MAC, and the remaining fields are produced and read by a subclass. ParseFromCsv finds
 * the row and passes it to ParseCsvConfigRow. SaveToCsv builds a row from CreateCsvConfigRow and
 * rewrites the file with that row replaced or appended. In both directions, an empty or null path
 * falls back to the subclass's default path.
 */
using Microsoft.VisualBasic.FileIO;

namespace CituInfra.Configurations.CnvioMargining
{
    public abstract class CnvioMarginingConfigBase
    {
        protected abstract string GetDefaultCsvConfigPath();

        protected abstract void ParseCsvConfigRow(string[] configRow);

        protected abstract IEnumerable<string> CreateCsvConfigRow();

        /// <summary>
        /// Returns false without calling ParseCsvConfigRow when no row has this MAC or the file
        /// cannot be read.
        /// </summary>
        public virtual bool ParseFromCsv(string macAddress, string csvPath = "")
        {
            if (string.IsNullOrEmpty(csvPath))
            {
                csvPath = GetDefaultCsvConfigPath();
            }
            var row = GetCsvRowByMacAddress(macAddress, csvPath);
            if (row == null)
            {
                return false;
            }

            // The array passed still includes the MAC at index 0.
            ParseCsvConfigRow(row);
            return true;
        }

        public virtual void SaveToCsv(string macAddress, string csvPath = "")
        {
            if (string.IsNullOrEmpty(csvPath))
            {
                csvPath = GetDefaultCsvConfigPath();
            }

            var data = macAddress + "," + string.Join(',', CreateCsvConfigRow());

            UpdateCsvMacAddressRow(macAddress, data, csvPath);
        }

        /// <summary>
        /// Returns the first row whose first field matches exactly, as an ordinal and
        /// case-sensitive comparison. A missing file or any read error yields null, the same as no
        /// match.
        /// </summary>
        protected string[]? GetCsvRowByMacAddress(string macAddress, string csvPath)
        {
            try
            {
                using TextFieldParser csvParser = new TextFieldParser(csvPath);
                csvParser.TextFieldType = FieldType.Delimited;
                csvParser.SetDelimiters(",");

                while (!csvParser.EndOfData)
                {
                    var fields = csvParser.ReadFields();
                    if (fields != null && macAddress == fields[0])
                    {
                        return fields;
                    }
                }
            }
            catch (Exception)
            {
                //do nothing  
            }

            return null;
        }

        /// <summary>
        /// Every row with a matching first field becomes data, so duplicate MAC rows are all
        /// replaced. Other rows are rejoined with plain commas, without any quoting the parser
        /// removed.
        /// </summary>
        protected void UpdateCsvMacAddressRow(string macAddress, string data, string csvPath)
        {
            var updatedLines = new List<string>();
            bool found = false;

            try
            {
                using TextFieldParser csvParser = new TextFieldParser(csvPath);
                csvParser.TextFieldType = FieldType.Delimited;
                csvParser.SetDelimiters(",");

                while (!csvParser.EndOfData)
                {
                    var fields = csvParser.ReadFields();
                    if (fields != null)
                    {
                        var line = string.Join(",", fields);
                        if (macAddress == fields[0])
                        {
                            line = data;
                            found = true;
                        }
                        updatedLines.Add(line);
                    }
                }
            }
            catch (FileNotFoundException)
            {
            }

            // A read that fails any other way throws before this point, so the file is only
            // rewritten from a whole read or when there is no file yet.
            if (!found)
            {
                // A MAC not already present is added as the last line.
                updatedLines.Add(data);
            }

            File.WriteAllLines(csvPath, updatedLines);
        }
    }
}
