/*
 * Removes items from a ConcurrentBag, which has no positions: TryTake hands back whichever item
 * the bag yields. The index passed to TryRemoveAt only decides whether a take is tried. Clear
 * takes as many items as Count reported when it started.
 */
using System.Collections.Concurrent;

namespace Types.Extensions.Collections
{
    public static class ConcurrentBagExtensions
    {
        public static void Clear<T>(this ConcurrentBag<T> concurrentBag)
        {
            concurrentBag.RemoveNumberOfItems(concurrentBag.Count);
        }

        public static bool TryRemoveAt<T>(this ConcurrentBag<T> concurrentBag, int index, out T itemRemoved)
        {
            var numberOfItems = concurrentBag.Count;
            itemRemoved = default(T);
            return index > numberOfItems || concurrentBag.TryTake(out itemRemoved);
        }

        public static void RemoveNumberOfItems<T>(this ConcurrentBag<T> concurrentBag, int numberOfItems)
        {
            for (var index = 0; index < numberOfItems; index++)
            {
                concurrentBag.TryRemoveAt(0, out var _);
            }
        }
    }
}
