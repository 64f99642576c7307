using Mvc.Core.API.Model;

namespace Mvc.Core.Implementation.Container.ModelItemContainer
{
    /// <summary>
    /// The class is used for holding a mvc models instances.
    /// </summary>
    public interface IModelItemContainer
    {
        /// <summary>
        /// Getting the mvc item instance with a type.
        /// Respect the interfaces.
        /// </summary>
        TModelType GetModel<TModelType>(string modelName, params object[] constructorArguments)
            where TModelType : class, IModel;
    }
}
