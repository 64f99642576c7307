using System;

namespace Mvc.Core.Implementation.Types.Allocation
{
    /// <summary>
    /// The API for the Instance factory.
    /// Used for creating instances of types.
    /// </summary>
    internal interface IInstanceFactory
    {
        /// <summary>
        /// Used reflection to create new instance of type.
        /// </summary>
        /// <typeparam name="TInstanceType">The Instance type.</typeparam>
        /// <param name="type">The instance to create type.</param>
        /// <param name="constructorParams">The instance constructor parameter.</param>
        /// <returns>New instance from the specified type.</returns>
        TInstanceType CreateInstance<TInstanceType>(Type type, params object[] constructorParams) where TInstanceType : class;
    }
}
