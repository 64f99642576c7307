using System.Collections.Generic;

namespace WiFi.Core.Api.Oids.Data
{
    /// <summary>
    /// Builds and parses OID buffers. The overloads with packages nest extra package headers; the
    /// basic ones do not.
    /// </summary>
    public interface IOidPackage
    {

        /// <summary>
        ///     Pack oid with raw data
        /// </summary>
        /// <param name="oidNumber"></param>
        /// <param name="packages"></param>
        /// <param name="oidType"></param>
        /// <param name="inputRawData"></param>
        /// <param name="packedOidData"></param>
        void PackOid(uint oidNumber, List<object> packages, int oidType, byte[] inputRawData, out byte[] packedOidData);

        /// <summary>
        ///     Pack oid for basic oids
        /// </summary>
        /// <param name="oidNumber"></param>
        /// <param name="inputRawData"></param>
        /// <param name="packedOidData"></param>
        void PackOid(uint oidNumber, byte[] inputRawData, out byte[] packedOidData);

        /// <summary>
        ///     Unpack oid with raw data
        /// </summary>
        /// <param name="oidNumber"></param>
        /// <param name="packages"></param>
        /// <param name="packedData"></param>
        /// <param name="unpackOidData"></param>
        void UnPackOid(uint oidNumber, List<object> packages, byte[] packedData, out byte[] unpackOidData);

        /// <summary>
        ///     Unpack oid for basic oids
        /// </summary>
        /// <param name="oidNumber"></param>
        /// <param name="packedData"></param>
        /// <param name="unpackOidData"></param>
        void UnPackOid(uint oidNumber, byte[] packedData, out byte[] unpackOidData);
    }
}
