using Mvc.Core.API.Core.Item;

namespace Mvc.Core.API.Control
{
    /// <summary>
    /// Marker interface of the Control items of the container.
    /// </summary>
    public interface IControl : IMvcItem
    {
    }
}
