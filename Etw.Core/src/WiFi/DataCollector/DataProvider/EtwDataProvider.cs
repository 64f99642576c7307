/*
 * Groups ETW buffers, in order, into a map from trigger events to the parsed events that follow
 * them. GetAllEvents keeps a current trigger key: debug, continue and stand-alone ids open a new
 * key, and trigger ids open a facade key. Other buffers are resolved to a GenericInfo subtype by
 * the injected type finder and built through CreateInstanceSafe. Each is filed under its event id,
 * in the current trigger or in the last trigger with the same reason.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Etw.Core.Api.Buffer;
using Etw.Core.Api.WiFi.Data.FwData.General;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;
using Etw.Core.Api.WiFi.Data.FwData.VersionFour.GenericDebug;
using Etw.Core.Api.WiFi.DataProvider;
using Etw.Core.WiFi.TypeFinder;

namespace Etw.Core.WiFi.DataCollector.DataProvider
{
    internal class EtwDataProvider : IEtwDataProvider
    {
        protected readonly IEnumerable<IEtwBuffer> Buffers;
        protected readonly IGenericInfoTypeFinder TypeFinder;
        protected readonly IList<Type> GenericInfoTypes;

        internal EtwDataProvider(IEnumerable<IEtwBuffer> buffers, IGenericInfoTypeFinder typeFinder)
        {
            Buffers = buffers;
            TypeFinder = typeFinder;
            // Collects every type in this assembly that derives from GenericInfo (IsSubclassOf
            // excludes GenericInfo itself); the type finder searches this list for each buffer.
            GenericInfoTypes = System.Reflection.Assembly.GetExecutingAssembly().GetTypes()
                .Where(t => t.IsSubclassOf(typeof(GenericInfo)))
                .ToList();
        }

        public virtual IDictionary<GenericDebugEventInfo, IDictionary<int, IEnumerable<GenericInfo>>> GetAllEvents()
        {
            var dict = new Dictionary<GenericDebugEventInfo, IDictionary<int, IEnumerable<GenericInfo>>>();
            // debugEventInfo is the current trigger key for later buffers; continuesEventInfo is
            // non-null only while that trigger came from a continue or stand-alone buffer, and
            // then stand-alone ids stop opening new triggers.
            GenericDebugEventInfo debugEventInfo = null;
            GenericContinuesDebugEventInfo continuesEventInfo = null;

            var debugEventId = typeof(GenericDebugEventInfo)
                .GetCustomAttribute<EventTypeAttribute>()
                .Id;

            var continueDebugEventId = typeof(GenericContinuesDebugEventInfo)
                .GetCustomAttribute<EventTypeAttribute>()
                .Id;

            var debugEventsInMonoBuffer = new List<int>
            {
                debugEventId,
                continueDebugEventId,
            };

            // A buffer with one of these ids starts a new facade trigger key below.
            var triggerEventIds = System.Reflection.Assembly.GetExecutingAssembly()
                .GetTypes()
                .Where(t => t.IsSubclassOf(typeof(GenericInfo)) && t.GetCustomAttribute<TriggerEventTypeAttribute>() != null)
                .Select(t => t.GetCustomAttribute<TriggerEventTypeAttribute>().Id)
                .ToList();

            var standAloneEvents = GenericInfoTypes
                .Where(t =>
                {
                    var eventTypeAttribute = t.GetCustomAttribute<EventTypeAttribute>();
                    return eventTypeAttribute != null && eventTypeAttribute.StandAlone;
                }).Select(t => t.GetCustomAttribute<EventTypeAttribute>().Id).ToList();

            foreach (var buffer in Buffers)
            {
                Logger.Core.Log.InternalLog.LogDebug($" etw event id = {buffer.Id}");
                if (buffer.Id == debugEventId || buffer.Id == continueDebugEventId
                    || (continuesEventInfo == null && standAloneEvents.Contains(buffer.Id)))
                {
                    if (buffer.Id == debugEventId)
                    {
                        debugEventInfo = new GenericDebugEventInfo(buffer);
                        continuesEventInfo = null;
                    }
                    else
                    {
                        // Stand-alone buffers also become a GenericContinuesDebugEventInfo, so
                        // later stand-alone ids count as ordinary events until a debug event
                        // resets continuesEventInfo.
                        debugEventInfo = continuesEventInfo = new GenericContinuesDebugEventInfo(buffer);
                    }

                    dict.Add(debugEventInfo, new Dictionary<int, IEnumerable<GenericInfo>>());
                    // Triggers with reason 5002 or 5055 keep an empty inner map but still become
                    // the current trigger for the buffers that follow.
                    if (debugEventInfo.EventReason == 5002
                        || debugEventInfo.EventReason == 5055)
                    {
                        continue;
                    }

                    // The trigger is stored under the id of its own class attribute, not
                    // buffer.Id, so a stand-alone trigger appears under the continue event id.
                    dict[debugEventInfo] =
                        new Dictionary<int, IEnumerable<GenericInfo>>
                        {
                            {
                                debugEventInfo.GetType().GetCustomAttribute<EventTypeAttribute>().Id,
                                new List<GenericInfo> { debugEventInfo }
                            },
                        };

                    // A stand-alone buffer falls through so it is also parsed into its own
                    // GenericInfo type below.
                    if (debugEventsInMonoBuffer.Contains(buffer.Id))
                    {
                        continue;
                    }
                }

                if (triggerEventIds.Contains(buffer.Id))
                {
                    // A trigger buffer still goes on to type lookup, so its own parsed info can be
                    // filed under this new key.
                    dict.Add(debugEventInfo = new GenericDebugEventInfoFacade(buffer), new Dictionary<int, IEnumerable<GenericInfo>>());
                    continuesEventInfo = null;
                }

                var infoType = TypeFinder.GetGenericInfoType(GenericInfoTypes, buffer);

                // Buffers with no matching type or failed construction are dropped without a log
                // entry.
                if (infoType == null)
                {
                    continue;
                }

                GenericInfo eventInfo;
                if ((eventInfo = CreateInstanceSafe(infoType, buffer)) == null)
                {
                    continue;
                }

                if (debugEventInfo == null)
                {
                    dict.Add(debugEventInfo = new GenericDebugEventInfoFacade(buffer), new Dictionary<int, IEnumerable<GenericInfo>>());
                }

                // This list is created under the current trigger even when the event is filed
                // elsewhere below, leaving an empty entry.
                if (!dict[debugEventInfo].ContainsKey(buffer.Id))
                {
                    dict[debugEventInfo][buffer.Id] = new List<GenericInfo>();
                }

                // The cast holds because every inner value this method creates is a List.
                if (debugEventInfo.EventReason == eventInfo.EventReason)
                {
                    ((List<GenericInfo>)dict[debugEventInfo][buffer.Id]).Add(eventInfo);
                }
                else
                {
                    // Example: current trigger reason 7, event reason 3; the event goes to the
                    // last key with reason 3 in the dictionary's enumeration order, or is only
                    // logged if none exists.
                    var lastContinuesTriggerEvent = dict.Keys.LastOrDefault(key => key.EventReason == eventInfo.EventReason);
                    if (lastContinuesTriggerEvent != null)
                    {
                        if (!dict[lastContinuesTriggerEvent].ContainsKey(buffer.Id))
                        {
                            dict[lastContinuesTriggerEvent][buffer.Id] = new List<GenericInfo>();
                        }

                        ((List<GenericInfo>)dict[lastContinuesTriggerEvent][buffer.Id]).Add(eventInfo);
                    }
                    else
                    {
                        Logger.Core.Log.InternalLog.LogError($"Could not find suitable trigger Id for event {eventInfo.EventReason}.");
                    }
                }
            }

            PrintDictionary(dict);

            return dict;
        }

        protected void PrintDictionary(IDictionary<GenericDebugEventInfo, IDictionary<int, IEnumerable<GenericInfo>>> dictionary)
        {
            Logger.Core.Log.InternalLog.LogDebug("============================================");
            Logger.Core.Log.InternalLog.LogDebug("===== print dictionary of etw buffers ======");
            Logger.Core.Log.InternalLog.LogDebug("============================================");

            foreach (var innerDictionary in dictionary)
            {
                Logger.Core.Log.InternalLog.LogDebug("dictionary key (trigger type)= " + innerDictionary.Key.GetType().Name + ", count " + innerDictionary.Value.Count);
                foreach (var item in innerDictionary.Value)
                {
                    Logger.Core.Log.InternalLog.LogDebug($"    event id = {item.Key}, count {item.Value.Count()}");
                    foreach (var etwBuffer in item.Value)
                    {
                        Logger.Core.Log.InternalLog.LogDebug($"         " + etwBuffer);
                    }
                }
            }
        }

        /// <summary>
        /// Calls a public or non-public constructor taking the buffer's Data; any exception or a
        /// result that is not a GenericInfo yields null, which GetAllEvents skips.
        /// </summary>
        protected GenericInfo CreateInstanceSafe(Type type, IEtwBuffer item)
        {
            try
            {
                return Activator.CreateInstance(
                    type,
                    System.Reflection.BindingFlags.Instance
                        | System.Reflection.BindingFlags.NonPublic
                        | System.Reflection.BindingFlags.Public,
                    null,
                    new object[] { item.Data },
                    null) as GenericInfo;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
