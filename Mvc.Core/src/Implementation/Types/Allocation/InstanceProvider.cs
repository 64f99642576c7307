/*
 * Builds instances of each loaded class that implements a requested interface, found through the
 * shared TypesCache. MVC item types are not built directly: they are requested by their first item
 * name from the container that bound this provider, so that container caches and binds them. Other
 * types come from the instance factory; those that are IDisposable are kept and disposed together
 * when the provider is disposed. OnBind must have run before any MVC item type is requested, since
 * the container reference is set only there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Mvc.Core.API.Control;
using Mvc.Core.API.Core.Container;
using Mvc.Core.API.Core.Item;
using Mvc.Core.API.Defs;
using Mvc.Core.API.Model;
using Mvc.Core.API.Model.Attributes;
using Mvc.Core.API.Types.Allocation;
using Mvc.Core.API.View;
using Mvc.Core.Implementation.Types.Cache;
using Mvc.Core.Implementation.Types.Reflector;

namespace Mvc.Core.Implementation.Types.Allocation
{
    /// <summary>
    /// The name under which containers resolve this provider as a model.
    /// </summary>
    [ModelItem(MvcCoreNamesDefs.InstanceProvider)]
    internal class InstanceProvider : IInstanceProvider
    {
        /// <summary>
        /// Non-MVC disposable instances this provider built, which it disposes in Dispose.
        /// </summary>
        private readonly List<IDisposable> m_Instances;
        private readonly IInstanceFactory m_InstanceFactory;
        private readonly IMvcItemReflector m_MvcItemReflector;

        internal InstanceProvider() : this(new InstanceFactory(), new MvcTypeReflector())
        {
        }

        internal InstanceProvider(InstanceFactory instanceFactory, IMvcItemReflector mvcItemReflector)
        {
            m_InstanceFactory = instanceFactory;
            m_MvcItemReflector = mvcItemReflector;
            m_Instances = new List<IDisposable>();
        }


        /// <summary>
        /// Set by OnBind; null until the provider is bound to a container.
        /// </summary>
        private IMvcItemContainer m_MvcItemContainer;

        /// <inheritdoc />
        public void OnBind(IMvcItemContainer mvcItemContainer)
        {
            m_MvcItemContainer = mvcItemContainer;
        }

        /// <inheritdoc />
        public TInterfaceType GetImplementationByInterface<TInterfaceType>(params object[] constructorParams)
            where TInterfaceType : class
        {
            // Because the sequence below is lazy, only the first type's instance is built. The
            // choice follows the cache's order, and an interface with no implementations gives
            // null.
            return GetImplementationsByInterface<TInterfaceType>(constructorParams).FirstOrDefault();
        }

        /// <inheritdoc />
        public IEnumerable<TInterfaceType> GetImplementationsByInterface<TInterfaceType>(params object[] constructorParams)
            where TInterfaceType : class
        {
            // Deferred, so each enumeration builds new instances and records disposables again.
            // Types from dynamic assemblies are skipped.
            return TypesCache.GetImplementingTypesByInterface(typeof(TInterfaceType))
                             .Where(type => !type.Assembly.IsDynamic)
                             .Select(type => CreateInstance<TInterfaceType>(type, constructorParams));
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // The list is cleared afterwards, so a repeat Dispose does not reach the same
            // instances again.
            m_Instances.ForEach(instance => instance.Dispose());
            m_Instances.Clear();
        }

        /// <summary>
        /// Creates new instance
        /// </summary>
        private TInterfaceType CreateInstance<TInterfaceType>(Type type, params object[] constructorParams)
            where TInterfaceType : class
        {
            // The test is on the requested interface, not the concrete class: asking for an
            // interface that extends IMvcItem routes through the container.
            if (typeof(IMvcItem).IsAssignableFrom(typeof(TInterfaceType)))
                return CreateInstanceFromMvcItemContainer<TInterfaceType>(type, constructorParams);

            var handler = m_InstanceFactory.CreateInstance<TInterfaceType>(type, constructorParams);

            if (handler is IDisposable)
                m_Instances.Add(handler as IDisposable);

            return handler;
        }

        private TInterfaceType CreateInstanceFromMvcItemContainer<TInterfaceType>(Type type, params object[] constructorParams)
            where TInterfaceType : class
        {
            // Only the first name tag is used; a class with no tags passes a null name on to the
            // container.
            var mvcItemName = m_MvcItemReflector.FindAllMvcItemNames(type).FirstOrDefault();
            MethodInfo method = null;

            // The generic method is looked up by name on the container's runtime type and closed
            // over TInterfaceType, so that type must have exactly one public method of each name.
            var containerType = m_MvcItemContainer.GetType();
            // IModel is tested first, so an interface that is both a model and a control or view
            // is fetched as a model.
            if (typeof(IModel).IsAssignableFrom(typeof(TInterfaceType)))
            {
                method = containerType.GetMethod(nameof(IMvcItemContainer.GetModelItem))
                                      .MakeGenericMethod(typeof(TInterfaceType));
            }
            else if (typeof(IControl).IsAssignableFrom(typeof(TInterfaceType)))
            {
                method = containerType.GetMethod(nameof(IMvcItemContainer.GetControlItem))
                                      .MakeGenericMethod(typeof(TInterfaceType));
            }
            else if (typeof(IView).IsAssignableFrom(typeof(TInterfaceType)))
            {
                method = containerType.GetMethod(nameof(IMvcItemContainer.GetViewItem))
                                      .MakeGenericMethod(typeof(TInterfaceType));
            }
            else
                throw new ArgumentNullException("Given type " + typeof(TInterfaceType).FullName + " is not one the MVC Items.");

            // constructorParams is passed as one element, filling the container method's params
            // array argument.
            return method.Invoke(m_MvcItemContainer, new object[] {mvcItemName, constructorParams}) as TInterfaceType;
        }
    }
}
