/*
 * Declares the attributes that tag TLV struct classes. FwTlvTypeAttribute maps a class to its TLV
 * type, and TlvDataParser's static constructor reads it to build its type map. The struct-type
 * attributes can only be constructed inside this assembly. The debug variant may be applied more
 * than once to one class, with a version that defaults to 1.
 */
using System;
using Evdaren.Data.Tlv.Types.Enum;

namespace Evdaren.Data.Tlv.Attributes
{
	public class FwTlvTypeAttribute : Attribute
	{
		public FwTlvTypeAttribute(FwTlvTypes tlvType)
		{
			this.TlvType = tlvType;
		}
		public FwTlvTypes TlvType { get; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class FwTlvStructTypeAttribute : Attribute
	{
		internal FwTlvStructTypeAttribute(string tlvStructType)
		{
			TlvStructType = tlvStructType;
		}

		public string TlvStructType { get; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class FwTlvStructDebugTypeAttribute : FwTlvStructTypeAttribute
	{
		internal FwTlvStructDebugTypeAttribute(string tlvStructType, int version = 1) : base(tlvStructType)
		{
			Version = version;
		}

		internal int Version { get; }
	}
}
