/*
 * Holds a fixed set of services and hands out those that match a requested type.
 */
using System.Collections.Generic;
using System.Linq;
using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Container;

namespace Wtf.Net.Imp.Container
{
    internal class WtfServiceContainer : IWtfServiceContainer
    {
        private readonly IEnumerable<IWtfService> m_WtfServices;

        internal WtfServiceContainer(IEnumerable<IWtfService> wtfServices) => m_WtfServices = wtfServices;

        /// <summary>
        /// The filter is lazy, so each enumeration re-runs the type test; a service that implements
        /// several requested types appears in each result.
        /// </summary>
        public IEnumerable<TServiceType> GetAllServicesByType<TServiceType>() where TServiceType : IWtfService =>
            m_WtfServices.Where(wtfService => wtfService is TServiceType).Cast<TServiceType>();
    }
}
