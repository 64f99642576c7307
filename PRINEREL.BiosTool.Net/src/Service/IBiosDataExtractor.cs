using System;
using System.Collections.Generic;
using PRINEREL.BiosTool.Net.Data;

namespace PRINEREL.BiosTool.Net.Service
{
    /// <summary>
    /// Read the bios tables from the BIOS.
    /// </summary>
    internal interface IBiosDataExtractor
    {
        /// <summary>
        /// Reads the named table from BIOS.
        /// The name is represented as a 4-character string.
        /// </summary>
        List<uint> ReadAcpiTable(string tableName);

        /// <summary>
        /// Reads the DSM table from BIOS.
        /// </summary>
        uint[] ReadAcpiDsmTable(Guid guid, uint revisionId);

        /// <summary>
        /// Read UEFI table.
        /// </summary>
        /// <param name="uefiTable">Validated and enriched UEFI table from spec file.</param>
        /// <param name="guid">GUID read from UEFI spec.</param>
        List<uint> ReadUefiTable(UEFITable uefiTable, Guid guid);
    }
}
