using System;

namespace Mvc.Core.API.Core.Attributes
{
    /// <summary>
    /// The class representation of the attribute the mvc item is using
    /// for binding between names and Mvc items.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ItemAttribute : Attribute
    {
        /// <summary>
        /// Protected, so only the tagged subclasses can be applied.
        /// </summary>
        protected ItemAttribute(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// The Name represented by the attribute that will be used
        /// for reflection and find the items by type and tag.
        /// </summary>
        /// <example>[ModelItem("Node_Primitive_Model")]</example>
        public string Name { get; private set; }
    }
}
