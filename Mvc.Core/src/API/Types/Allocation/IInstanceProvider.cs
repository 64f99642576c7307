using System;
using System.Collections.Generic;
using Mvc.Core.API.Core.Item;
using Mvc.Core.API.Model;

namespace Mvc.Core.API.Types.Allocation
{
    /// <summary>
    /// The Interface represents the facade for types allocation.
    /// Allocates types by interfaces.
    /// </summary>
    public interface IInstanceProvider : IModel, IMvcItem, IDisposable
    {
        /// <summary>
        /// Get the implementation by interface.
        /// </summary>
        /// <typeparam name="TInterfaceType">The interface type of whom to find the implementation.</typeparam>
        /// <param name="constructorParams">The constructor parameters for the implementation.</param>
        /// <returns>The Implementation.</returns>
        TInterfaceType GetImplementationByInterface<TInterfaceType>(params object[] constructorParams) where TInterfaceType : class;

        /// <summary>
        /// Get multiple implementations by interface.
        /// </summary>
        /// <typeparam name="TInterfaceType">The interface type of whom to find the implementation.</typeparam>
        /// <param name="constructorParams">The constructor parameters for the implementation.</param>
        /// <returns>The Implementation.</returns>
        IEnumerable<TInterfaceType> GetImplementationsByInterface<TInterfaceType>(params object[] constructorParams) where TInterfaceType : class;
    }
}
