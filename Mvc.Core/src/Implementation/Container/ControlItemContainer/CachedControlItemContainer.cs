using Mvc.Core.API.Control;
using Mvc.Core.Implementation.Container.ItemContainerBase;

namespace Mvc.Core.Implementation.Container.ControlItemContainer
{
    /// <summary>
    /// The Class is used for holding a mvc contorllers instances.
    /// Is Cached, Meaning That the same instance will be returns on 
    /// multiple calls.
    /// </summary>
    internal class CachedControlItemContainer : CachedItemContainerBase, IControlItemContainer
    {
        /// <inheritdoc />
        public TControllerType GetControl<TControllerType>(string controlName, params object[] constructorArguments)
            where TControllerType : class, IControl
        {
            // Returns one shared controller per name within this container.
            return GetMvcItemInstance<TControllerType>(controlName, constructorArguments);
        }
    }
}
