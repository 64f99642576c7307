/*
 * Creates an instance of a given runtime type through Activator, allowing non-public constructors,
 * and casts it to the requested type.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Mvc.Core.Implementation.Types.Allocation
{
    internal class InstanceFactory : IInstanceFactory
    {
        /// <inheritdoc />
        public TInstanceType CreateInstance<TInstanceType>(Type type, params object[] constructorParams)
            where TInstanceType : class
        {
            // All-null or empty arguments become a null array, which picks the parameterless
            // constructor; for example, (null, null) builds with no arguments. The as cast yields
            // null when the object isn't a TInstanceType.
            if (constructorParams.All(arg => arg == null))
                constructorParams = null;

            return Activator.CreateInstance(type,
                                            BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public,
                                            null,
                                            constructorParams,
                                            null) as TInstanceType;
        }
    }
}
