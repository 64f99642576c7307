using System;
using Mvc.Core.API.Core.Attributes;

namespace Mvc.Core.API.Control.Attributes
{
    /// <summary>
    /// The class could be used as an attribute which id will be taken to reflect
    /// the Instance from IoC
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ControlItemAttribute : ItemAttribute
    {
        /// <summary>
        /// Multiple names are allowed; each one becomes a cache key for the same instance.
        /// </summary>
        public ControlItemAttribute(string controlName) : base(controlName)
        {
        }
    }
}
