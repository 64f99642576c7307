using Mvc.Core.API.Core.Container;

namespace Mvc.Core.API.Core.Item
{
    /// <summary>
    /// The Interface acts as the marker and common interface for all MVC item types.
    /// Every type added to the IoC will have to implement this interface.
    /// </summary>
    public interface IMvcItem
    {
        /// <summary>
        /// Called after the Item has been added and binded to container
        /// </summary>
        void OnBind(IMvcItemContainer mvcItemContainer);
    }
}
