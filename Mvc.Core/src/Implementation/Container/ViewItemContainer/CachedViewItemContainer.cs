using Mvc.Core.API.View;
using Mvc.Core.Implementation.Container.ItemContainerBase;

namespace Mvc.Core.Implementation.Container.ViewItemContainer
{
    /// <summary>
    /// The Class is used for holding a mvc views instances.
    /// Is Cached, Meaning That the same instance will be returns on 
    /// multiple calls.
    /// </summary>
    internal class CachedViewItemContainer : CachedItemContainerBase, IViewItemContainer
    {
        /// <inheritdoc />
        public TViewType GetView<TViewType>(string viewName, params object[] constructorArguments)
            where TViewType : class, IView
        {
            // Returns one shared instance per name within this container.
            return GetMvcItemInstance<TViewType>(viewName, constructorArguments);
        }
    }
}
