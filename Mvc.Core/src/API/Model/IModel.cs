using Mvc.Core.API.Core.Item;

namespace Mvc.Core.API.Model
{
    /// <summary>
    /// Marker interface of the Model items of the container.
    /// </summary>
    public interface IModel : IMvcItem
    {
    }
}
