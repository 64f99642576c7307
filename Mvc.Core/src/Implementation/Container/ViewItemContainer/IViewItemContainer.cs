using Mvc.Core.API.View;

namespace Mvc.Core.Implementation.Container.ViewItemContainer
{
    /// <summary>
    /// Implementations decide whether a view is cached and which thread creates it.
    /// </summary>
    public interface IViewItemContainer
    {
        /// <summary>
        /// Getting the mvc item instance with a type.
        /// Respect the interfaces.
        /// </summary>
        TViewType GetView<TViewType>(string viewName, params object[] constructorArguments) where TViewType : class, IView;
    }
}
