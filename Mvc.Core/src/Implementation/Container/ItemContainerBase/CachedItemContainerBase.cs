using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Mvc.Core.API.Core.Item;
using Mvc.Core.Implementation.Types.Allocation;
using Mvc.Core.Implementation.Types.Reflector;

namespace Mvc.Core.Implementation.Container.ItemContainerBase
{
    /// <summary>
    /// Caches item types map.
    /// Will cache the found instances and only the cache.
    /// </summary>
    internal class CachedItemContainerBase : ContainerBase
    {
        #region Fields

        /// <summary>
        /// Cache for holding the item's types.
        /// </summary>
        protected readonly IDictionary<string, IMvcItem> ItemTypesMap;

        #endregion

        protected CachedItemContainerBase()
        {
            ItemTypesMap = new ConcurrentDictionary<string, IMvcItem>();
        }

        /// <summary>
        /// Getting the mvc item instance with a type.
        /// Respect the interfaces.
        /// </summary>
        protected override TItemType GetMvcItemInstance<TItemType>(string mvcItemName, params object[] constructorArguments)
        {
            // Check-then-create runs under one lock, so concurrent first requests share one
            // instance.
            lock (ItemTypesMap)
            {
                if (ItemTypesMap.ContainsKey(mvcItemName))
                    return ItemTypesMap[mvcItemName] as TItemType;

                var newInstance = base.GetMvcItemInstance<TItemType>(mvcItemName, constructorArguments);

                // The instance is stored under all of its names, so fetching "A" also serves a later
                // "B" on the same type without building a new one.
                this.MvcTypeReflector.FindAllMvcItemNames(newInstance)
                    .ToList()
                    .ForEach(name => ItemTypesMap[name] = newInstance);

                // This reads back from the map, so it throws if the instance's type does not carry the
                // requested name.
                return ItemTypesMap[mvcItemName] as TItemType;
            }
        }
    }
}
