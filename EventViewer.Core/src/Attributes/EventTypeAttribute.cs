/*
 * Tags a class with a numeric event id, readable through Id.
 */
using System;

namespace EventViewer.Core.Imp.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    class EventTypeAttribute: Attribute {
        public EventTypeAttribute(long attrId) { Id = attrId; }

        public long Id { get; }
    }
}
