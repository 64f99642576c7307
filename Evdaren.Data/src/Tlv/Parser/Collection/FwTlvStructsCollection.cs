/*
 * Wraps a sequence of parsed TLV structs as a collection. The sequence is kept as given, without
 * copying. Every enumeration walks the wrapped sequence again. A single empty instance is built
 * once in the static constructor, and Empty returns that same instance on every call.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Evdaren.Data.Tlv.Parser.Collection.Extensions;
using Evdaren.Data.Tlv.Types;
using Evdaren.Data.Tlv.Types.Extensions;

namespace Evdaren.Data.Tlv.Parser.Collection
{
	internal class FwTlvStructsCollection : IFwTlvStructsCollection
	{
		private static readonly IFwTlvStructsCollection EmptyCollection;
		private readonly IEnumerable<IFwTlvTypeStruct> m_FwTlvTypeDebugStructs;

		/// <summary>
		/// Building the shared empty instance here means every caller of Empty gets one shared
		/// object.
		/// </summary>
		static FwTlvStructsCollection()
		{
			EmptyCollection = new FwTlvStructsCollection(Enumerable.Empty<IFwTlvTypeStruct>());
		}

		internal FwTlvStructsCollection(IEnumerable<IFwTlvTypeStruct> fwTlvTypeDebugStructs)
		{
			m_FwTlvTypeDebugStructs = fwTlvTypeDebugStructs;
		}

		/// <summary>
		/// The enumerator comes straight from the stored sequence, so a lazy sequence is
		/// re-evaluated on each enumeration.
		/// </summary>
		public IEnumerator<IFwTlvTypeStruct> GetEnumerator()
		{
			return m_FwTlvTypeDebugStructs.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		internal static IFwTlvStructsCollection Empty()
		{
			return EmptyCollection;
		}
	}
}
