using System.Collections.Generic;
using Mvc.Core.API.Core.Container;

namespace Mvc.Core.Implementation.Container.Host
{
    /// <summary>
    /// This exposes every registered container so they can be enumerated.
    /// </summary>
    public interface IMvcItemsContainerHost
    {
        /// <summary>
        /// Get all of the containers in the system.
        /// </summary>
        /// <returns>all of the containers in the system.</returns>
        IEnumerable<IMvcItemContainer> GetAllContainers();
    }
}
