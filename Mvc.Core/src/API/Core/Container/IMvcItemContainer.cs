using System;
using Mvc.Core.API.Control;
using Mvc.Core.API.Model;
using Mvc.Core.API.View;

namespace Mvc.Core.API.Core.Container
{
    /// <summary>
    /// The interface specifies the API for the collection of Mvc Items.
    /// The api selects the correct method 
    /// </summary>
    public interface IMvcItemContainer : IDisposable
    {
        /// <summary>
        /// The container unique id.
        /// </summary>
        Guid ContainerId { get; }

        /// <summary>
        /// Get the control item instance by an name and constructor arguments.
        /// </summary>
        /// <typeparam name="TControlType">The type of the item.</typeparam>
        /// <param name="controlName">The name of the specific item.</param>
        /// <param name="constructorArguments">constructor arguments.</param>
        /// <returns>The specified instance.</returns>
        TControlType GetControlItem<TControlType>(string controlName, params object[] constructorArguments) where TControlType : class, IControl;

        /// <summary>
        /// Get the view item instance by an name and constructor arguments.
        /// </summary>
        /// <typeparam name="TViewType">The type of the item.</typeparam>
        /// <param name="viewName">The name of the specific item.</param>
        /// <param name="constructorArguments">constructor arguments.</param>
        /// <returns>The specified instance.</returns>
        TViewType GetViewItem<TViewType>(string viewName, params object[] constructorArguments) where TViewType : class, IView;

        /// <summary>
        /// Get the model item instance by an name and constructor arguments.
        /// </summary>
        /// <typeparam name="TModelType">The type of the item.</typeparam>
        /// <param name="modelName">The name of the specific item.</param>
        /// <param name="constructorArguments">constructor arguments.</param>
        /// <returns>The specified instance.</returns>
        TModelType GetModelItem<TModelType>(string modelName, params object[] constructorArguments) where TModelType : class, IModel;
    }
}
