/*
 * Chooses a GenericInfo type by buffer version: version 5 uses the id-and-version match, version 6
 * maps two fixed ids to fixed types, and other versions first try four special ids matched by id
 * alone, then the id-and-version match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Etw.Core.Api.Buffer;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;
using Etw.Core.Api.WiFi.Data.FwData.VersionFive.DeviceMemory;
using Etw.Core.Api.WiFi.Data.FwData.VersionFour.Dbg;
using Etw.Core.Api.WiFi.Data.FwData.VersionFour.DeviceMemory;
using Etw.Core.Api.WiFi.Data.FwData.VersionFour.FiFo;
using Etw.Core.Api.WiFi.Data.FwData.VersionSix.Software;

namespace Etw.Core.WiFi.TypeFinder
{
    internal class VersionFiveTypeFinder : IGenericInfoTypeFinder
    {
        public Type GetGenericInfoType(IEnumerable<Type> genericInfoTypes, IEtwBuffer buffer)
        {
            if (buffer.Version == 5)
            {
                return GetGenericInfoTypeFromVersionFive(genericInfoTypes, buffer);
            }

            if (buffer.Version == 6)
            {
                return GetGenericInfoTypeFromVersionSix(genericInfoTypes, buffer);
            }

            // Special ids win first; e.g. a version-4 buffer with the RxFifo id gets the first
            // candidate with that id whatever its version.
            return GetGenericInfoTypeFromVersionFour(genericInfoTypes, buffer) ?? GetGenericInfoTypeFromVersionFive(genericInfoTypes, buffer);
        }

        private Type GetGenericInfoTypeFromVersionFour(IEnumerable<Type> genericInfoTypes, IEtwBuffer buffer)
        {
            // Each special id comes from a known class's attribute; the search returns the first
            // candidate whose EventTypeAttribute has that id, ignoring version and trigger
            // attributes.
            var rxFiFoId = typeof(DumpRxFifoInfo).GetCustomAttribute<EventTypeAttribute>().Id;
            if (rxFiFoId == buffer.Id)
            {
                return genericInfoTypes.FirstOrDefault(t =>
                {
                    var attribute = t.GetCustomAttribute<EventTypeAttribute>();
                    return attribute != null && attribute.Id == rxFiFoId;
                });
            }

            var txFiFoId = typeof(DumpTxFifoInfo).GetCustomAttribute<EventTypeAttribute>().Id;
            if (txFiFoId == buffer.Id)
            {
                return genericInfoTypes.FirstOrDefault(t =>
                {
                    var attribute = t.GetCustomAttribute<EventTypeAttribute>();
                    return attribute != null && attribute.Id == txFiFoId;
                });
            }

            var memoryInfoId = typeof(DumpDeviceMemoryInfo).GetCustomAttribute<EventTypeAttribute>().Id;
            if (memoryInfoId == buffer.Id)
            {
                return genericInfoTypes.FirstOrDefault(t =>
                {
                    var attribute = t.GetCustomAttribute<EventTypeAttribute>();
                    return attribute != null && attribute.Id == memoryInfoId;
                });
            }

            var dbgMonitorId = typeof(DumpDbgInfo).GetCustomAttribute<EventTypeAttribute>().Id;
            if (dbgMonitorId == buffer.Id)
            {
                return genericInfoTypes.FirstOrDefault(t =>
                {
                    var attribute = t.GetCustomAttribute<EventTypeAttribute>();
                    return attribute != null && attribute.Id == dbgMonitorId;
                });
            }

            return null;
        }

        private Type GetGenericInfoTypeFromVersionSix(IEnumerable<Type> genericInfoTypes, IEtwBuffer buffer)
        {
            // Both types are returned directly, so they are used even if absent from
            // genericInfoTypes; if their ids were equal, the software-info type would win because
            // it is checked first.
            var memoryInfoId = typeof(DumpSharedMemVersionFiveConfigurationInfo).GetCustomAttribute<EventTypeAttribute>().Id;
            var versionInfoId = typeof(DeviceSwInfoVersionSix).GetCustomAttribute<EventTypeAttribute>().Id;

            if (buffer.Id == versionInfoId)
            {
                return typeof(DeviceSwInfoVersionSix);
            }

            if (buffer.Id == memoryInfoId)
            {
                return typeof(DumpSharedMemVersionFiveConfigurationInfo);
            }

            // Any other version-6 id yields null, so the caller drops the buffer.
            return null;
        }

        private Type GetGenericInfoTypeFromVersionFive(IEnumerable<Type> genericInfoTypes, IEtwBuffer buffer)
        {
            // EventTypeAttribute decides alone when present; otherwise a non-null
            // TriggerEventTypeAttribute must match both id and version.
            return genericInfoTypes.FirstOrDefault(t =>
            {
                var eventTypeAttribute = t.GetCustomAttribute<EventTypeAttribute>();
                if (eventTypeAttribute != null)
                {
                    return eventTypeAttribute.Id == buffer.Id && eventTypeAttribute.Version == buffer.Version;
                }

                var triggerEventTypeAttribute = t.GetCustomAttribute<TriggerEventTypeAttribute>();
                return triggerEventTypeAttribute != null
                    && triggerEventTypeAttribute.Id == buffer.Id
                    && triggerEventTypeAttribute.Version == buffer.Version;
            });
        }
    }
}
