/*
 * Marks a packet class with a display name, at most once per class.
 */
using System;

namespace LdbgParser.Packets.Attributes
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    internal class PacketDataAttribute : Attribute
    {
        public string? Name { get; set; }
    }
}
