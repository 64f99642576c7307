using PRINEREL.BiosTool.Net.Data;

namespace PRINEREL.BiosTool.Net.Service
{
    /// <summary>
    /// Format and create CLI response with the key:value pairs for ACPI, UEFI and SPEC version.
    /// </summary>
    internal interface IBiosCliFormatter
    {
        /// <summary>
        /// Prepare the key: value pairs for each element on the list.
        /// Returns concatenated result as valid - or invalid if something is off.
        /// </summary>
        string FormatValidatedConf(ValidatedBiosConf validatedConf, bool verbose = true, bool showValidationInfo = true);
    }
}
