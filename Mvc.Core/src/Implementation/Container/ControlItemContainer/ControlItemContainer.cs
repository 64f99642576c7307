using Mvc.Core.API.Control;
using Mvc.Core.Implementation.Container.ItemContainerBase;

namespace Mvc.Core.Implementation.Container.ControlItemContainer
{
    /// <summary>
    /// The class is a wrapper and holder for MVCItems.
    /// The class is represents a basic way to create instances of MVCItems.
    /// It means that a new Instance will be created for each call and 
    /// the item will not be cached.
    /// </summary>
    internal class ControlItemContainer : ContainerBase, IControlItemContainer
    {
        /// <inheritdoc />
        public TControllerType GetControl<TControllerType>(string controlName, params object[] constructorArguments)
            where TControllerType : class, IControl
        {
            // A new controller is built on every call, with no caching.
            return GetMvcItemInstance<TControllerType>(controlName, constructorArguments);
        }
    }
}
