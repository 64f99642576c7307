/*
 * Table kind names for ACPI method tables and ACPI DSM tables.
 */
namespace PRINEREL.BiosTool.Net.Service
{
    internal class BiosTablesConsts
    {
        public const string AcpiMethodTable = "ACPI_METHOD";
        public const string AcpiDsmTable = "ACPI_DSM";
    }
}
