/*
 * Supplies cached views, building and binding each one on the application's main UI thread through
 * IApplicationHost. Creation and the BindItem call both happen inside the function passed to the
 * host, so a new view's OnBind also runs on the UI thread.
 */
using Mvc.Core.API.Host;
using Mvc.Core.API.View;
using Mvc.Core.Implementation.Container.Binder;
using Mvc.Core.Implementation.Container.ItemContainerBase;

namespace Mvc.Core.Implementation.Container.ViewItemContainer
{
    /// <summary>
    /// The Class is used for holding a mvc views instances.
    /// Is Cached, Meaning That the same instance will be returns on 
    /// multiple calls.
    /// </summary>
    internal class CachedHostViewItemContainer : CachedItemContainerBase, IViewItemContainer
    {
        /// <summary>
        /// The owning MvcItemContainer, which CreateNew passes in after constructing it.
        /// </summary>
        private readonly IItemBinder m_Binder;
        private readonly IApplicationHost m_ApplicationHost;

        internal CachedHostViewItemContainer(IItemBinder binder, IApplicationHost applicationHost)
        {
            m_Binder = binder;
            m_ApplicationHost = applicationHost;
        }

        /// <inheritdoc />
        public TViewType GetView<TViewType>(string viewName, params object[] constructorArguments)
            where TViewType : class, IView
        {
            return GetMvcItemInstanceAndBind<TViewType>(viewName, constructorArguments);
        }

        private TViewType GetMvcItemInstanceAndBind<TViewType>(string viewName, object[] constructorArguments)
            where TViewType : class, IView
        {
            System.Func<TViewType> invokeFunc = () =>
                                                {
                                                    var handler = GetMvcItemInstance<TViewType>(viewName, constructorArguments);
                                                    return m_Binder.BindItem(handler);
                                                };
            // The host's result goes straight back to the caller. A view found in the cache is
            // bound again, and BindItem returns it without calling OnBind.
            return m_ApplicationHost.InvokeOnMainUiThread(invokeFunc);
        }
    }
}
