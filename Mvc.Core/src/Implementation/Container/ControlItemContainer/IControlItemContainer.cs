using Mvc.Core.API.Control;

namespace Mvc.Core.Implementation.Container.ControlItemContainer
{
    /// <summary>
    /// The class is used for holding a mvc controllers instances.
    /// </summary>
    public interface IControlItemContainer
    {
        /// <summary>
        /// Getting the mvc item instance with a type.
        /// Respect the interfaces.
        /// </summary>
        TControllerType GetControl<TControllerType>(string controlName, params object[] constructorArguments) where TControllerType : class, IControl;
    }
}
