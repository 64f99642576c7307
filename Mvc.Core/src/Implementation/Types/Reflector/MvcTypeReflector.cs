/*
 * Turns item names into concrete types, and types back into names, using the ItemAttribute tags on
 * classes. Name-to-type lookup searches only the classes that TypesCache lists as implementing the
 * requested interface.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Mvc.Core.API.Core.Attributes;
using Mvc.Core.API.Core.Item;
using Mvc.Core.Implementation.Types.Cache;

namespace Mvc.Core.Implementation.Types.Reflector
{
    internal class MvcTypeReflector : IMvcItemReflector
    {
        /// <inheritdoc />
        public Type FindMvcItemType<TItemType>(string mvcItemName) where TItemType : class, IMvcItem
        {
            // The first class whose own, non-inherited tags include the name wins, in cache order.
            // For example, a class tagged with two names answers to either.
            var type = TypesCache.GetImplementingTypesByInterface(typeof(TItemType))
                                 .FirstOrDefault(t => t.GetCustomAttributes<ItemAttribute>(false)
                                                       .Any(attribute => attribute.Name == mvcItemName));

            // An unknown name, or a name on a class that doesn't implement TItemType, throws here
            // instead of returning null.
            if (type == null)
                throw new Exception($"No Implementing types were found for {typeof(TItemType)} with {mvcItemName} tag.");

            return type;
        }

        /// <inheritdoc />
        public IEnumerable<string> FindAllMvcItemNames(IMvcItem mvcItem)
        {
            return this.FindAllMvcItemNames(mvcItem.GetType());
        }

        /// <inheritdoc />
        public IEnumerable<string> FindAllMvcItemNames(Type mvcType)
        {
            if (!typeof(IMvcItem).IsAssignableFrom(mvcType))
                throw new ArgumentException("The Given type \"" + mvcType.FullName + "\" is not MvcItem Type.");

            // Only non-inherited attributes count, so a subclass does not answer to its base
            // class's names. A type with no tags gives an empty list.
            return mvcType.GetCustomAttributes<ItemAttribute>(false).Select(attribute => attribute.Name).ToList();
        }
    }
}
