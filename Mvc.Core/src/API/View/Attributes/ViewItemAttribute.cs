using System;
using Mvc.Core.API.Core.Attributes;

namespace Mvc.Core.API.View.Attributes
{
    /// <summary>
    /// The class could be used as an attribute which id will be taken to reflect
    /// the Instance from IoC
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ViewItemAttribute : ItemAttribute
    {
        /// <summary>
        /// Only one view name is allowed per class, unlike model and control items.
        /// </summary>
        public ViewItemAttribute(string viewName) : base(viewName)
        {
        }
    }
}
