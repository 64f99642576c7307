/*
 * Filters parsed events down to those of type T and returns them as a new list in their original
 * order.
 */
using System.Collections.Generic;
using System.Linq;

namespace Etw.Core.Api.WiFi.Data.FwData.General.GenericInfoExtensions
{
    public static class GenericInfoExtension
    {
        public static List<T> CastAs<T>(this IEnumerable<GenericInfo> items)
            where T : class
        {
            return items.Where(item => item is T).Cast<T>().ToList();
        }
    }
}
