using System;
using Mvc.Core.API.Core.Attributes;

namespace Mvc.Core.API.Model.Attributes
{
    /// <summary>
    /// The class could be used as an attribute which id will be taken to reflect
    /// the Instance from IoC
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ModelItemAttribute : ItemAttribute
    {
        /// <summary>
        /// Multiple names are allowed; each one becomes a cache key for the same instance.
        /// </summary>
        public ModelItemAttribute(string modelName) : base(modelName)
        {
        }
    }
}
