namespace PRINEREL.BiosTool.Net.Data
{
    /// <summary>
    /// BIOS related data definitions.
    /// These should be immutable.
    /// </summary>
    internal static class BiosDataDefs
    {
        internal const uint OidSvBiosTableQuery = 4282384935;
        internal const uint OidSvBiosDsmQuery = 4282384937;
        /// <summary>
        /// ACPI table names are exactly four characters, matching the ReadAcpiTable and ReadTable
        /// contracts.
        /// </summary>
        internal const uint BiosTableNameLength = 4;
        internal const uint BiosTableMaxSize = 1648;
    }
}
