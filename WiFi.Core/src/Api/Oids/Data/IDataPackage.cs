using System.Linq;

namespace WiFi.Core.Api.Oids.Data
{
    /// <summary>
    /// Wraps data in a package header and unwraps it again. The raw overloads take bytes in place
    /// of typed data.
    /// </summary>
    public interface IDataPackage<TData,TPackedData,TUnpackedData,in TPackageDataStructure>
    {
        /// <summary>
        ///     Pack data
        /// </summary>
        /// <param name="dataToPack"></param>
        /// <param name="packageData"></param>
        /// <param name="packedData"></param>
        void PackData(TData dataToPack, TPackageDataStructure packageData, out byte[] packedData);

        /// <summary>
        ///     Raw data to pack
        /// </summary>
        /// <param name="rawdataToPack"></param>
        /// <param name="packageStructure"></param>
        /// <param name="packedRawData"></param>
        void PackRawData(byte[] rawdataToPack, TPackageDataStructure packageStructure, out byte[] packedRawData);

        /// <summary>
        ///     Unpack data
        /// </summary>
        /// <param name="packedData"></param>
        /// <param name="packageData"></param>
        /// <param name="unPackedData"></param>
        void UnPackData(TPackedData packedData, TPackageDataStructure packageData,out TUnpackedData unPackedData);

        /// <summary>
        ///     Unpack raw data
        /// </summary>
        /// <param name="packedData"></param>
        /// <param name="packageData"></param>
        /// <param name="unPackedData"></param>
        void UnPackRawData(byte[] packedData, TPackageDataStructure packageData, out TUnpackedData unPackedData);

        /// <summary>
        ///     Remove header from packed data
        /// </summary>
        /// <param name="packedData"></param>
        /// <param name="headerSize"></param>
        /// <param name="unPackedData"></param>
        /// <remarks>Can be used to remove TLV</remarks>
        void RemoveHeader(byte[] packedData, int headerSize,  out TUnpackedData unPackedData);
    }
}
