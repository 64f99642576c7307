using Mvc.Core.API.Core.Item;

namespace Mvc.Core.API.View
{
    /// <summary>
    /// Marker interface of the View items of the container.
    /// </summary>
    public interface IView : IMvcItem
    {
    }
}
