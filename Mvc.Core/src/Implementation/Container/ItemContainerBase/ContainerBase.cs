/*
 * Base of the item containers. It resolves a name to a concrete type through the reflector, then
 * builds a fresh instance with the factory on every call. Cached subclasses override
 * GetMvcItemInstance and call back here only on a cache miss.
 */
using Mvc.Core.API.Core.Item;
using Mvc.Core.Implementation.Types.Allocation;
using Mvc.Core.Implementation.Types.Reflector;

namespace Mvc.Core.Implementation.Container.ItemContainerBase
{
    /// <summary>
    /// Implements the Basic Api for Mvc Item Container.
    /// </summary>
    internal class ContainerBase
    {
        private readonly IInstanceFactory m_InstanceFactory;
        protected readonly IMvcItemReflector MvcTypeReflector;

        protected ContainerBase() : this(new InstanceFactory(), new MvcTypeReflector())
        {
        }

        internal ContainerBase(InstanceFactory instanceFactory, IMvcItemReflector itemReflector)
        {
            m_InstanceFactory = instanceFactory;
            MvcTypeReflector = itemReflector;
        }

        protected virtual TItemType GetMvcItemInstance<TItemType>(string mvcItemName, params object[] constructorArguments)
            where TItemType : class, IMvcItem
        {
            // The type lookup throws when no class implementing TItemType carries the name. The
            // factory then passes the arguments to a matching constructor.
            return m_InstanceFactory.CreateInstance<TItemType>(MvcTypeReflector.FindMvcItemType<TItemType>(mvcItemName), constructorArguments);
        }
    }
}
