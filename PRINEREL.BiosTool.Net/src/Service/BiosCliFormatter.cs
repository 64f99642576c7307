/*
 * Renders a validated BIOS configuration as indented key/value text for the console.
 * FormatValidatedConf writes the version keys, then the ACPI section for each core, then the UEFI
 * section, and hands each table array to FormatValidatedConfNodes. That method recurses into every
 * array-valued property of each node. The indentation depth lives in one shared field that each
 * nesting level raises on entry and lowers on exit, so calls must stay balanced and one instance
 * must not format two configurations at once.
 */
using System;
using System.Linq;
using PRINEREL.BiosTool.Net.Data;
using Newtonsoft.Json.Linq;
using PRINEREL.BiosTool.Net.Service;

namespace PRINEREL.BiosTool.Net.Service
{
    internal class BiosCliFormatter : IBiosCliFormatter
    {
        private const int INDENTATION_SPACES = 2;
        /// <summary>
        /// Column width for keys: shorter keys are padded out to it, and longer ones get
        /// INDENTATION_SPACES spaces instead.
        /// </summary>
        private const int MAX_KEY_LENGTH = 15;
        private int m_IndentationLevel;

        public BiosCliFormatter()
        {
            m_IndentationLevel = 0;
        }

        public string FormatValidatedConf(
            ValidatedBiosConf validatedConf,
            bool verbose = true,
            bool showValidationInfo = true)
        {
            string formattedConf = "";
            // Resetting the depth keeps a formatting call that an earlier exception left
            // unbalanced from shifting this output.
            m_IndentationLevel = 0;
            formattedConf += KeyValueToString("FileVersion", validatedConf.FileVersion);
            formattedConf += KeyValueToString("SchemaVersion", validatedConf.SchemaVersion);

            JArray nodes = validatedConf.ACPI;
            if (nodes.Any())
            {
                formattedConf += Environment.NewLine;
                // ACPI entries sit one level deeper than UEFI ones because the depth is raised
                // here before their tables are formatted.
                formattedConf += KeyValueToString("ACPI", "");
                m_IndentationLevel++;
                foreach (var node in nodes)
                {
                    formattedConf += KeyValueToString("Core", node["Core"].ToString());
                    formattedConf += FormatValidatedConfNodes((JArray)node["Tables"], verbose, showValidationInfo, out _);
                }
                m_IndentationLevel--;
            }

            nodes = validatedConf.UEFI;
            if (nodes.Any())
            {
                formattedConf += Environment.NewLine;
                formattedConf += KeyValueToString("UEFI", string.Empty);
                formattedConf += FormatValidatedConfNodes(nodes, verbose, showValidationInfo, out _);
            }

            return formattedConf;
        }

        private string KeyValueToString(string key, string value, bool newLine = true)
        {
            string formattedString = newLine ? Environment.NewLine : "";
            string indentation = new String(' ', m_IndentationLevel * INDENTATION_SPACES);
            // Any value that parses as an int is shown in hex, so "16" becomes "0x10" and "-1"
            // becomes "0xFFFFFFFF"; other text passes through unchanged.
            value = int.TryParse(value, out int intValue) ? $"0x{intValue:X}" : value;
            string valueOffset = new String(' ', MAX_KEY_LENGTH - key.Length < 0 ? INDENTATION_SPACES : MAX_KEY_LENGTH - key.Length);
            // When a newline is requested, it goes after the value and a trailing space. Node
            // lines built with newLine false can therefore take description and validation text
            // before their own newline.
            string entity = indentation + key + valueOffset + value + " " + formattedString;
            return entity;
        }

        private string FormatValidatedConfNodes(JArray nodes, bool verbose, bool showValidationInfo, out bool isValid)
        {
            string formattedConf = "";
            isValid = true;
            m_IndentationLevel++;
            foreach (JToken node in nodes)
            {
                string key = "";
                string value = "";
                // Builds a key such as "Name Revision 2 Guid ..." from whichever of the three
                // fields exist; a node with none of them yields an empty key padded to
                // MAX_KEY_LENGTH.
                if (node["Name"] != null)
                    key += node["Name"]?.ToString();
                if (node["Revision"] != null)
                    key += $" {"Revision"} {node["Revision"]}";
                if (node["Guid"] != null)
                    key += $" {"Guid"} {node["Guid"]}";
                if (node["Value"] != null)
                    value += node["Value"]?.ToString();

                formattedConf += KeyValueToString(key, value, newLine: false);

                if (node["Description"] != null & verbose)
                    formattedConf += $"- {node["Description"]}";

                if (node["Error"] != null & showValidationInfo)
                {
                    isValid = false;
                    formattedConf += $"- Error: {node["Error"]}";
                }

                if (node["Warning"] != null & showValidationInfo)
                {
                    isValid = false;
                    formattedConf += $"- Warning: {node["Warning"]}";
                }

                formattedConf += Environment.NewLine;

                // Every array-valued property, whatever its name, is treated as a nested list of
                // nodes and formatted one level deeper.
                var properties = node.ToObject<JObject>()
                    .Properties()
                    .Where(prop => prop.Value.Type == JTokenType.Array);

                foreach (var property in properties)
                {
                    string nested = FormatValidatedConfNodes((JArray)property.Value, verbose, showValidationInfo, out var nestedIsValid);
                    if (verbose || !nestedIsValid)
                    {
                        isValid = false;
                        formattedConf += nested;
                    }
                }
            }
            m_IndentationLevel--;

            return formattedConf;
        }
    }
}
