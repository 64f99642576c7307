using Mvc.Core.API.Model;
using Mvc.Core.Implementation.Container.ItemContainerBase;

namespace Mvc.Core.Implementation.Container.ModelItemContainer
{
    /// <summary>
    /// The class is a wrapper and holder for MVCItems.
    /// The class is represents a basic way to create instances of MVCItems.
    /// It means that a new Instance will be created for each call and 
    /// the item will not be cached.
    /// </summary>
    internal class ModelItemContainer : ContainerBase, IModelItemContainer
    {
        /// <inheritdoc />
        public TModelType GetModel<TModelType>(string modelName, params object[] constructorArguments) where TModelType : class, IModel
        {
            // A new model is built on every call, with no caching.
            return GetMvcItemInstance<TModelType>(modelName, constructorArguments);
        }
    }
}
