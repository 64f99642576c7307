using System;

namespace PRINEREL.BiosTool.Net.Service
{
    /// <summary>
    /// Interface to BIOS.
    /// </summary>
    internal interface IBiosInterface
    {
        /// <summary>
        /// Read 4-letter named ACPI table from BIOS.
        /// </summary>
        byte[] ReadTable(string tableName);

        /// <summary>
        /// Read a value from DSM.
        /// </summary>
        uint ReadDsmTable(Guid guid, uint revisionId, uint funcIndex, uint funcArgs);
    }
}
