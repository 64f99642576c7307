using System;
using System.Collections.Generic;
using Mvc.Core.API.Core.Item;
using Mvc.Core.API.Model;

namespace Mvc.Core.API.Types.Cache
{
    /// <summary>
    /// The interface represents an compile and cache service for all loaded assemblies types.
    /// </summary>
    public interface ITypeCacheService : IModel, IMvcItem
    {
        /// <summary>
        /// Gets the implementing types with interface type.
        /// </summary>
        /// <typeparam name="TInterfaceType">The specified interface type.</typeparam>
        /// <returns>The Types that are implementing the specified interface.</returns>
        IEnumerable<Type> GetImplementingTypesByInterface<TInterfaceType>() where TInterfaceType : class;
    }
}
