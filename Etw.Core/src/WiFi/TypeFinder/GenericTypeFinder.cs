/*
 * Returns the first candidate, in the given order, whose EventTypeAttribute matches the buffer's
 * id and version; candidates without that attribute are matched on TriggerEventTypeAttribute, and
 * a type with neither never matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Etw.Core.Api.Buffer;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;

namespace Etw.Core.WiFi.TypeFinder
{
    internal class GenericTypeFinder : IGenericInfoTypeFinder
    {
        public Type GetGenericInfoType(IEnumerable<Type> genericInfoTypes, IEtwBuffer buffer)
        {
            return genericInfoTypes.FirstOrDefault(t =>
            {
                var eventTypeAttribute = t.GetCustomAttribute<EventTypeAttribute>();
                if (eventTypeAttribute != null)
                {
                    // A type with EventTypeAttribute is judged by it alone, even if it also has a
                    // trigger attribute.
                    return eventTypeAttribute.Id == buffer.Id && eventTypeAttribute.Version == buffer.Version;
                }

                var triggerEventTypeAttribute = t.GetCustomAttribute<TriggerEventTypeAttribute>();
                return triggerEventTypeAttribute?.Id == buffer.Id && triggerEventTypeAttribute?.Version == buffer.Version;
            });
        }
    }
}
