namespace NicIdentification.Api
{
    using System.Collections.Generic;
    using NicIdentification.Api.Data;

    public interface INicIdentifier
    {
        /// <summary>
        /// Returns the hardware name for the given hw
        /// </summary>
        /// <param name="hwType">hardware type</param>
        /// <returns>hw name or empty string on failure</returns>
        string FindHwName(int hwType);

        /// <summary>
        /// When isJacket is set, the name comes from the jacket table. Returns empty if the id is
        /// unknown, or null if the entry has no jacket name.
        /// </summary>
        string FindHwName(int hwType, bool isJacket);

        /// <summary>
        /// Returns the given step based on {step number : step alphabet + 0} <br />
        /// E.g. : 1 -> B0; 2 -> C0
        /// </summary>
        /// <param name="step">the step to be found</param>
        /// <returns>B0\C0\D0</returns>
        string FindStep(int step);

        /// <summary>
        /// Finds a step. <br />
        /// E.g. : 1 -> B0
        /// </summary>
        /// <param name="metadata">The metadata.</param>
        /// <returns>B0\C0\D0</returns>
        string FindStep(BuildMetadata metadata);

        /// <summary>
        /// Applies per-hardware step adjustments to HwStep; FindStep(metadata) delegates here.
        /// </summary>
        string FindStepMac(BuildMetadata metadata);

        /// <summary>
        /// Applies per-RF adjustments to RfStep before formatting.
        /// </summary>
        string FindStepPhy(BuildMetadata metadata);

        /// <summary>
        /// Finds an RF name
        /// </summary>
        /// <param name="rfId">The rf identifier.</param>
        /// <returns>The rf name.</returns>
        string FindRfName(int rfId);

        /// <summary>
        /// When isCdb is set, the CDB name table is used instead.
        /// </summary>
        string FindRfName(int rfId, bool isCdb);

        /// <summary>
        /// Finds a build type
        /// </summary>
        /// <param name="buildType">Type of the build.</param>
        /// <returns>The type string.</returns>
        string FindBuildType(int buildType);

        /// <summary>
        /// Returns build name based on the info metadata
        /// </summary>
        /// <param name="metadata">The metadata.</param>
        /// <returns>FW build name</returns>
        string FindFullBuild(BuildMetadata metadata);

        /// <summary>
        /// Returns build name based on the info metadata
        /// </summary>
        /// <param name="metadata">The metadata.</param>
        /// <returns>FW build name</returns>
        string FindBuildName(BuildMetadata metadata);

        /// <summary>
        /// Returns build name based on the info string supported for legacy drivers
        /// </summary>
        /// <param name="productNumber">The product number.</param>
        /// <returns>FW build name</returns>
        string FindFullBuild(string productNumber);

        /// <summary>
        /// Returns the live list, not a copy.
        /// </summary>
        IEnumerable<string> GetAllBuilds();
    }
}
