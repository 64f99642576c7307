using Mvc.Core.API.Core.Item;

namespace Mvc.Core.Implementation.Container.Binder
{
    /// <summary>
    /// The interface represent an API for binding items.
    /// </summary>
    internal interface IItemBinder
    {
        /// <summary>
        /// Bind the given item.
        /// </summary>
        TItem BindItem<TItem>(TItem item) where TItem : class, IMvcItem;
    }
}
