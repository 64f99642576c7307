/*
 * Hands out controls, views and models by name, each from its own cached sub-container, and binds
 * each returned item to this container. Binding records the item in m_Items and calls its OnBind
 * with this container, so an item such as InstanceProvider can later resolve further items through
 * it. Dispose walks the recorded items and disposes those that are IDisposable, swallowing their
 * exceptions. Both CreateNew overloads register the new container with the process-wide host. With
 * an application host, view creation and binding are moved onto the main UI thread.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Mvc.Core.API.Control;
using Mvc.Core.API.Core.Container;
using Mvc.Core.API.Core.Item;
using Mvc.Core.API.Host;
using Mvc.Core.API.Model;
using Mvc.Core.API.View;
using Mvc.Core.Implementation.Container.Binder;
using Mvc.Core.Implementation.Container.ControlItemContainer;
using Mvc.Core.Implementation.Container.Host;
using Mvc.Core.Implementation.Container.ModelItemContainer;
using Mvc.Core.Implementation.Container.ViewItemContainer;

namespace Mvc.Core.Implementation.Container
{
    /// <summary>
    /// The class represent thread safe container for MVC items.
    /// (Models, Controllers and Views)
    /// </summary>
    public class MvcItemContainer : IMvcItemContainer, IItemBinder
    {
        #region Fields

        private readonly ConcurrentBag<IMvcItem> m_Items;
        private readonly IControlItemContainer m_ControlItemContainer;
        /// <summary>
        /// Not readonly because the host-aware CreateNew sets it after construction: that view
        /// container needs this container as its binder.
        /// </summary>
        private IViewItemContainer m_ViewItemContainer;
        private readonly IModelItemContainer m_ModelItemContainer;

        #endregion

        public static IMvcItemContainer CreateNew()
        {
            var container = new MvcItemContainer(new CachedControlItemContainer(),
                                                 new CachedViewItemContainer(),
                                                 new CachedModelItemContainer());
            MvcItemsContainerHost.AddNewContainer(container);
            return container;
        }

        public static IMvcItemContainer CreateNew(IApplicationHost applicationHost)
        {
            // A null host falls back to the plain cached view container.
            if (applicationHost == null)
                return CreateNew();

            // The view slot stays null here and is filled below, once the container exists to
            // serve as the binder.
            var container = new MvcItemContainer(new CachedControlItemContainer(),
                                                 null,
                                                 new CachedModelItemContainer());
            MvcItemsContainerHost.AddNewContainer(container);
            // Views are created and bound inside the UI-thread call. GetViewItem's own BindItem
            // then finds the item already recorded and returns it without a second OnBind.
            container.m_ViewItemContainer = new CachedHostViewItemContainer(container, applicationHost);
            return container;
        }

        #region Constructors

        /// <summary>
        /// Cstor.
        /// </summary>
        internal MvcItemContainer(IControlItemContainer controlMvcItemContainer,
                                  IViewItemContainer viewMvcItemContainer,
                                  IModelItemContainer modelMvcItemContainer)
        {
            this.ContainerId = Guid.NewGuid();
            m_ControlItemContainer = controlMvcItemContainer;
            m_ViewItemContainer = viewMvcItemContainer;
            m_ModelItemContainer = modelMvcItemContainer;

            m_Items = new ConcurrentBag<IMvcItem>();
        }

        #endregion

        #region Implementation of IMvcItemContainer

        /// <inheritdoc />
        public Guid ContainerId { get; }



        /// <inheritdoc />
        public TControlType GetControlItem<TControlType>(string controlName, params object[] constructorArguments) where TControlType : class, IControl
        {
            var controlInstance = m_ControlItemContainer.GetControl<TControlType>(controlName, constructorArguments);
            // Cached sub-containers return the same instance on repeat requests, and BindItem
            // calls OnBind only the first time an item is seen.
            return BindItem(controlInstance);
        }

        /// <inheritdoc />
        public TViewType GetViewItem<TViewType>(string viewName, params object[] constructorArguments) where TViewType : class, IView
        {
            var viewInstance = m_ViewItemContainer.GetView<TViewType>(viewName, constructorArguments);
            return BindItem(viewInstance);
        }

        /// <inheritdoc />
        public TModelType GetModelItem<TModelType>(string modelName, params object[] constructorArguments) where TModelType : class, IModel
        {
            var modelInstance = m_ModelItemContainer.GetModel<TModelType>(modelName, constructorArguments);
            return BindItem(modelInstance);
        }
        #region Implementation of IDisposable

        /// <inheritdoc />
        public void Dispose()
        {
            // ToList copies the bag before disposing. Each item is disposed on its own, so one
            // throwing Dispose does not stop the others. Items remain in the bag afterwards.
            m_Items.ToList().ForEach(DisposeSafe);
        }

        private void DisposeSafe(IMvcItem item)
        {
            try
            {
                (item as IDisposable)?.Dispose();
            }
            catch
            {
                // Safe dispose.
            }
        }

        #endregion

        #endregion

        #region Implementation of IItemBinder

        /// <inheritdoc />
        public TItem BindItem<TItem>(TItem item) where TItem : class, IMvcItem
        {
            // Contains and Add run under one lock, so only one thread binding the same new item
            // calls OnBind.
            lock (m_Items)
            {
                // An item already recorded is returned as is, so OnBind runs once per item per
                // container.
                if (m_Items.Contains(item))
                    return item;

                m_Items.Add(item);
            }
            // Called after the lock is released, so other threads binding items are not held up
            // while OnBind runs.
            item.OnBind(this);
            return item;
        }

        #endregion
    }
}
