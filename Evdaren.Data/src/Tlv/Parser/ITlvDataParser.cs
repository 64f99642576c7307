using Evdaren.Data.Tlv.Parser.Collection;
using Evdaren.Data.Tlv.Types;
using System.Collections.Generic;

namespace Evdaren.Data.Tlv.Parser
{
    /// <summary>
    /// Yoyo Data interface for Tlv data parsing
    /// </summary>
    public interface ITlvDataParser
    {
		/// <summary>
        /// Get all Tlv structs from raw data
        /// </summary>
        /// <param name="tlvData">Raw data</param>
        /// <returns>All Tlv struct from raw data <see cref="IFwTlvStructsCollection"/></returns>
        IFwTlvStructsCollection GetAllTlvStructs(IEnumerable<byte> tlvData);

		/// <summary>
        /// Return the corresponding interface for given Tlv
        /// </summary>
        /// <param name="type">Tlv type</param>
        /// <param name="structData">Raw data</param>
        /// <returns>parsed Tlv struct</returns>
        IFwTlvTypeStruct GetTlvStruct(int type, IEnumerable<byte> structData);
    }
}
