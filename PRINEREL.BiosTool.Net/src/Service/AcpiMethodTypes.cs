namespace PRINEREL.BiosTool.Net.Service
{
    /// <summary>
    /// Argument types for different table and buffer formats for ACPI.
    /// </summary>
    enum AcpiMethodTypes
    {
        /// <summary>
        /// Values are implicit, starting at 0 here, so reordering members changes their numeric
        /// values.
        /// </summary>
        ACPI_METHOD_ARGUMENT_INTEGER,
        ACPI_METHOD_ARGUMENT_STRING,
        ACPI_METHOD_ARGUMENT_BUFFER,
        ACPI_METHOD_ARGUMENT_PACKAGE,
        ACPI_METHOD_ARGUMENT_PACKAGE_EX
    }
}
