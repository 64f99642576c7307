using PRINEREL.BiosTool.Net.Data;

namespace PRINEREL.BiosTool.Net.Service
{
    /// <summary>
    /// SGOM BIOS services to handle all SGOM BIOS operations.
    /// </summary>
    internal interface ISgomBiosServices
    {
        /// <summary>
        /// The name of the UEFI variable that holds the SGOM table.
        /// </summary>
        string SGOM_UEFI_VAR_NAME { get; }

        /// <summary>
        /// The UEFI GUID that needs to be looked up for the SGOM table.
        /// </summary>
        string SGOM_UEFI_GUID { get; }

        /// <summary>
        /// Returns SGOM_Table object.
        /// </summary>
        /// <param name="source">
        /// Source of data.
        /// </param>
        SgomTable CreateSgomTableConfiguration(string source = "BIOS");

        /// <summary>
        /// Return country code from locally provided array by index.
        /// </summary>
        string GetCountryCodeByIndex(uint index);

        /// <summary>
        /// Searches country code array for SGOM_CODES matching code index.
        /// </summary>
        int GetCountryCodeIndex(string code);

        /// <summary>
        /// Get and validate SGOM DB data and return them as a SGOM_Table.
        /// </summary>
        SgomTable GetValidatedSGOMTableData(string sgomDBFile = null);

        /// <summary>
        /// Read the contents of the SGOM DB file and return object.
        /// </summary>
        SgomTable ReadSgomDBTableFromFile(string sgomDBFile);

        /// <summary>
        /// Return SGOM object.
        /// </summary>
        SgomTable ReadSgomDBTableFromBios();

        /// <summary>
        /// Format the provided SGOM object and return them formatted as string.
        /// </summary>
        string FormatSgomTable(SgomTable sgomTable, bool compare = false);
    }
}
