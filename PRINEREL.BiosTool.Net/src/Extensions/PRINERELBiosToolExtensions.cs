namespace PRINEREL.BiosTool.Net.Extensions
{
    /// <summary>
    /// Named by the `T` alias of the ACPI parsing files, which take no member from it.
    /// </summary>
    internal static class PRINERELBiosToolExtensions
    {
    }
}
