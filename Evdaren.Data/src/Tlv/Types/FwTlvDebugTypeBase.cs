/*
 * Shared base for debug TLV payloads. The constructor reads an eight-byte header, a data version
 * then a domain, each a uint32 in the machine's byte order, and leaves ParsingIndex at 8 so
 * derived constructors continue from there. The version read here later selects which versioned
 * struct name the object reports.
 */
using System;
using System.Linq;
using System.Reflection;
using Evdaren.Data.Tlv.Attributes;

namespace Evdaren.Data.Tlv.Types
{
    public abstract class FwTlvDebugTypeBase : FwTlvTypeBase, IFwTlvTypeDebugStruct
    {
        public FwTlvTypeDbgHeader DbgHeader { get; } = new FwTlvTypeDbgHeader();

        /// <summary>
        /// Read offset shared with derived constructors; it advances even when a field is too short
        /// to read, so later fields keep their fixed offsets.
        /// </summary>
        protected int ParsingIndex;
        protected FwTlvDebugTypeBase(byte[] byteArray)
        {
            ParsingIndex = 0;
            if (byteArray.Length >= ParsingIndex + 4)
                DbgHeader.TlvDataVersion = BitConverter.ToUInt32(byteArray, 0);
            ParsingIndex += 4;
            if (byteArray.Length >= ParsingIndex + 4)
                DbgHeader.Domain = BitConverter.ToUInt32(byteArray, ParsingIndex);
            ParsingIndex += 4;
        }

        protected override string GetStructType()
        {
            var attributes = GetType().GetCustomAttributes<FwTlvStructDebugTypeAttribute>();
            // Types with no versioned debug-struct attributes fall back to the plain struct-type
            // attribute.
            if (!attributes.Any())
                return base.GetStructType();

            // With no attribute matching the header version, null is passed on and the name
            // becomes "UnKnown".
            var attribute = attributes.FirstOrDefault(debugAttribute => debugAttribute.Version == DbgHeader.TlvDataVersion);
            return GetStructType(attribute);
        }

    }
}
