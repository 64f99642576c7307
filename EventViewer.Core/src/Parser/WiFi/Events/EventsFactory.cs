/*
 * Creates a handler by reflection, passing the logger sequence as the only constructor argument.
 * NonPublic binding reaches internal constructors, and the as-cast yields null for types that do
 * not implement IEvent.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using EventViewer.Core.Imp.Events;
using EventViewer.Core.Imp.Logger;

namespace EventViewer.Core.Imp.Parser.WiFi.Events
{
    internal static class EventsFactory
    {
        internal static IEvent GetEventInstance(Type type, IEnumerable<ILogger> loggers)
        {
            return Activator.CreateInstance(
                type,
                bindingAttr: BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance,
                binder: null,
                args: new object[] { loggers },
                culture: CultureInfo.CurrentCulture) as IEvent;
        }
    }
}
