/*
 * Flattens a struct collection into one dictionary per struct, converting the structs in parallel.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evdaren.Data.Tlv.Types.Extensions;

namespace Evdaren.Data.Tlv.Parser.Collection.Extensions
{
	public static class FwTlvStructsCollectionExtension
	{
		public static IList<Dictionary<string, object>> ToFlatList(this IFwTlvStructsCollection collection)
		{
			ConcurrentBag<Dictionary<string, object>> bag = new ConcurrentBag<Dictionary<string, object>>();
			// The collection is copied to a list before the parallel loop. A null collection makes
			// ToList throw.
			Parallel.ForEach(collection.ToList(), fwTlvStruct =>
			{
                var dictionary = fwTlvStruct.ToDictionary();
                if (dictionary == null)
                {
                    // Non-debug structs yield null from ToDictionary and are left out.
                    return;
                }
                bag.Add(dictionary);
			});
			// ConcurrentBag keeps no insertion order, so the result order need not match the order
			// of the input structs.
			return bag.ToList();
		}
	}
}
