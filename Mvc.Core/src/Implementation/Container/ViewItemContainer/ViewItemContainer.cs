using Mvc.Core.API.View;
using Mvc.Core.Implementation.Container.ItemContainerBase;

namespace Mvc.Core.Implementation.Container.ViewItemContainer
{
    /// <summary>
    /// The class is a wrapper and holder for MVCItems.
    /// The class is represents a basic way to create instances of MVCItems.
    /// It means that a new Instance will be created for each call and 
    /// the item will not be cached.
    /// </summary>
    internal class ViewItemContainer : ContainerBase, IViewItemContainer
    {
        /// <inheritdoc />
        public TViewType GetView<TViewType>(string viewName, params object[] constructorArguments) where TViewType : class, IView
        {
            // A new view is built on every call, with no caching.
            return GetMvcItemInstance<TViewType>(viewName, constructorArguments);
        }
    }
}
