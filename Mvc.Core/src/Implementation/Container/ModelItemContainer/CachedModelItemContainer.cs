using Mvc.Core.API.Model;
using Mvc.Core.Implementation.Container.ItemContainerBase;

namespace Mvc.Core.Implementation.Container.ModelItemContainer
{
    /// <summary>
    /// The Class is used for holding a mvc models instances.
    /// Is Cached, Meaning That the same instance will be returns on 
    /// multiple calls.
    /// </summary>
    internal class CachedModelItemContainer : CachedItemContainerBase, IModelItemContainer
    {
        /// <inheritdoc />
        public TModelType GetModel<TModelType>(string modelName, params object[] constructorArguments) where TModelType : class, IModel
        {
            // Returns one shared instance per name within this container.
            return GetMvcItemInstance<TModelType>(modelName, constructorArguments);
        }
    }
}
