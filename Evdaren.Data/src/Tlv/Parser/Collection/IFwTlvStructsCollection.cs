using System.Collections.Generic;
using Evdaren.Data.Tlv.Types;

namespace Evdaren.Data.Tlv.Parser.Collection
{
    /// <summary>
    /// The structs parsed from a firmware TLV stream
    /// </summary>
    public interface IFwTlvStructsCollection : IEnumerable<IFwTlvTypeStruct>
    {
    }
}
