using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Etw.Core.Api.BT.Data.FwData.General.Attributes;
using Etw.Core.Api.Buffer;

namespace Etw.Core.BT.TypeFinder
{
    internal class GenericTypeFinder : IGenericInfoTypeFinder
    {
        /// <summary>
        /// Returns the first type whose event attribute matches both the buffer's id and version,
        /// or null when none matches.
        /// </summary>
        public Type GetGenericInfoType(IEnumerable<Type> genericInfoTypes, IEtwBuffer buffer)
        {
            return genericInfoTypes.FirstOrDefault(t =>
            {
                var eventTypeAttribute = t.GetCustomAttribute<EventTypeAttribute>();
                if (eventTypeAttribute != null)
                {
                    return eventTypeAttribute.Id == buffer.Id && eventTypeAttribute.Version == buffer.Version;
                }

                var triggerEventTypeAttribute = t.GetCustomAttribute<TriggerEventTypeAttribute>();
                return triggerEventTypeAttribute?.Id == buffer.Id && triggerEventTypeAttribute?.Version == buffer.Version;
            });
        }
    }
}
