/*
 * Keeps a process-wide registry of the item containers passed to AddNewContainer, which
 * MvcItemContainer.CreateNew calls for each container it builds. The static constructor creates
 * the shared bag and the single host instance that CurrentHost hands out. GetAllContainers exposes
 * that same bag to callers.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using Mvc.Core.API.Core.Container;

namespace Mvc.Core.Implementation.Container.Host
{
    public class MvcItemsContainerHost : IMvcItemsContainerHost
    {
        #region Fields

        private static readonly ConcurrentBag<IMvcItemContainer> Containers;
        private static readonly MvcItemsContainerHost CurrentInstance;

        #endregion

        #region Constructors/destructors

        static MvcItemsContainerHost()
        {
            Containers = new ConcurrentBag<IMvcItemContainer>();
            CurrentInstance = new MvcItemsContainerHost();
        }

        #endregion

        public static IMvcItemsContainerHost CurrentHost()
        {
            return CurrentInstance;
        }

        #region Implementation of IMvcItemsContainerHost

        /// <inheritdoc />
        public IEnumerable<IMvcItemContainer> GetAllContainers()
        {
            // Returns the live bag itself; enumerating a ConcurrentBag walks a snapshot, so
            // containers added meanwhile do not disturb a running loop.
            return Containers;
        }

        internal static void AddNewContainer(IMvcItemContainer container)
        {
            Containers.Add(container);
        }

        #endregion
    }
}
