using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Etw.Core.Api.BT.Data.FwData.BTVersionOne.GenericDebug;
using Etw.Core.Api.BT.Data.FwData.General;
using Etw.Core.Api.BT.Data.FwData.General.Attributes;
using Etw.Core.Api.BT.DataProvider;
using Etw.Core.Api.Buffer;
using Etw.Core.BT.TypeFinder;

namespace Etw.Core.BT.DataCollector.DataProvider
{
    /// <summary>
    /// Groups BT firmware records under the debug or trigger event they belong to, keyed by the
    /// grouping event and then by record id, as the Wi-Fi provider does (BT has no continues-events).
    /// </summary>
    internal class EtwDataProvider : IEtwDataProvider
    {
        protected readonly IEnumerable<IEtwBuffer> Buffers;
        protected readonly IGenericInfoTypeFinder TypeFinder;
        protected readonly IList<Type> GenericInfoTypes;

        internal EtwDataProvider(IEnumerable<IEtwBuffer> buffers, IGenericInfoTypeFinder typeFinder)
        {
            Buffers = buffers;
            TypeFinder = typeFinder;
            GenericInfoTypes = Assembly.GetExecutingAssembly().GetTypes()
                .Where(t => t.IsSubclassOf(typeof(GenericInfo)))
                .ToList();
        }

        /// <summary>
        /// Walks the buffers in order, keeping the current grouping event. Each record goes to that
        /// event's group when the reasons match. Otherwise it goes to the last key with the same
        /// reason.
        /// </summary>
        public IDictionary<GenericDebugEventInfo, IDictionary<int, IEnumerable<GenericInfo>>> GetAllEvents()
        {
            var dict = new Dictionary<GenericDebugEventInfo, IDictionary<int, IEnumerable<GenericInfo>>>();
            GenericDebugEventInfo debugEventInfo = null;

            var debugEventId = typeof(GenericDebugEventInfo).GetCustomAttribute<EventTypeAttribute>().Id;

            var triggerEventIds = GenericInfoTypes
                .Where(t => t.GetCustomAttribute<TriggerEventTypeAttribute>() != null)
                .Select(t => t.GetCustomAttribute<TriggerEventTypeAttribute>().Id)
                .ToList();

            foreach (var buffer in Buffers)
            {
                Logger.Core.Log.InternalLog.LogDebug($" etw event id = {buffer.Id}");
                if (buffer.Id == debugEventId)
                {
                    debugEventInfo = new GenericDebugEventInfo(buffer);
                    dict.Add(debugEventInfo, new Dictionary<int, IEnumerable<GenericInfo>>
                    {
                        { debugEventId, new List<GenericInfo> { debugEventInfo } },
                    });
                    continue;
                }

                if (triggerEventIds.Contains(buffer.Id))
                {
                    dict.Add(debugEventInfo = new GenericDebugEventInfoFacade(buffer), new Dictionary<int, IEnumerable<GenericInfo>>());
                }

                var infoType = TypeFinder.GetGenericInfoType(GenericInfoTypes, buffer);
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

                var groupEvent = debugEventInfo.EventReason == eventInfo.EventReason
                    ? debugEventInfo
                    : dict.Keys.LastOrDefault(key => key.EventReason == eventInfo.EventReason);
                if (groupEvent == null)
                {
                    Logger.Core.Log.InternalLog.LogError($"Could not find suitable trigger Id for event {eventInfo.EventReason}.");
                    continue;
                }

                if (!dict[groupEvent].ContainsKey(buffer.Id))
                {
                    dict[groupEvent][buffer.Id] = new List<GenericInfo>();
                }

                ((List<GenericInfo>)dict[groupEvent][buffer.Id]).Add(eventInfo);
            }

            return dict;
        }

        /// <summary>
        /// Tries any constructor that takes the raw data array, public or not. Construction
        /// failures give null instead of an exception.
        /// </summary>
        protected GenericInfo CreateInstanceSafe(Type type, IEtwBuffer item)
        {
            try
            {
                return Activator.CreateInstance(
                    type,
                    BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public,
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
