using System;
using System.Collections.Generic;
using Mvc.Core.API.Core.Item;

namespace Mvc.Core.Implementation.Types.Reflector
{
    /// <summary>
    /// The Interface represents a class that is scanning the assembly for 
    /// specific attributes in order to load all of the types from the assembly.
    /// </summary>
    internal interface IMvcItemReflector
    {
        /// <summary>
        /// Use the type Cache service to find the type which the item represents.
        /// </summary>
        /// <typeparam name="TItemType">The item type which is used to filter types from the cache service by interface.</typeparam>
        /// <param name="mvcItemName">The item attribute name.</param>
        /// <returns>The type of the mvc item.</returns>
        Type FindMvcItemType<TItemType>(string mvcItemName) where TItemType : class, IMvcItem;

        /// <summary>
        /// Finds all of the names given to an item.
        /// </summary>
        /// <param name="item">The item instance to reflect the names from.</param>
        /// <returns>Return value of the all of the names given to an item</returns>
        IEnumerable<string> FindAllMvcItemNames(IMvcItem item);

        /// <summary>
        /// Finds all of the names given to an item.
        /// </summary>
        /// <param name="mvcType">The mvc type which to reflect the names from.</param>
        /// <returns>Return value of the all of the names given to an item</returns>
        IEnumerable<string> FindAllMvcItemNames(Type mvcType);
    }
}
