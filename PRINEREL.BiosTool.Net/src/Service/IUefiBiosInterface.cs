using System;

namespace PRINEREL.BiosTool.Net.Service
{
    /// <summary>
    /// Interface to UEFI variables in BIOS.
    /// </summary>
    internal interface IUefiBiosInterface
    {
        /// <summary>
        /// Read UEFI variable.
        /// </summary>
        byte[] ReadVariable(string variableName, Guid guid, uint varSize);
    }
}
