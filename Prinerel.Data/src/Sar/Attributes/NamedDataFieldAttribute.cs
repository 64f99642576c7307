using System;

namespace Prinerel.Data.WiFi.Sar.Attributes
{
    /// <summary>
    /// The display name of a data field or enum member.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class NamedDataFieldAttribute : Attribute
    {
        public NamedDataFieldAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
