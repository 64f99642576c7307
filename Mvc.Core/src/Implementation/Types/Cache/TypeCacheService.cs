/*
 * Exposes the process-wide TypesCache as a model item resolvable by name. Binding does nothing
 * because it keeps no state of its own. Each call returns the concrete classes whose stored
 * interface list contains the requested interface.
 */
using System;
using System.Collections.Generic;
using Mvc.Core.API.Core.Container;
using Mvc.Core.API.Defs;
using Mvc.Core.API.Model.Attributes;
using Mvc.Core.API.Types.Cache;

namespace Mvc.Core.Implementation.Types.Cache
{
    [ModelItem(MvcCoreNamesDefs.TypeCacheService)]
    internal class TypeCacheService : ITypeCacheService
    {
        /// <inheritdoc />
        public void OnBind(IMvcItemContainer mvcItemContainer)
        {
        }

        /// <inheritdoc />
        public IEnumerable<Type> GetImplementingTypesByInterface<TInterfaceType>() where TInterfaceType : class
        {
            return TypesCache.GetImplementingTypesByInterface(typeof(TInterfaceType));
        }
    }
}
