/*
 * Reads Windows performance counters for Wi-Fi monitoring. It finds the description of a matching
 * WLAN interface, reads the next value of a given counter, and turns a whole counter category into
 * a name-sorted list of raw values and timestamps. WifiMonitorPCW reads the category once,
 * converts each counter's instances through ProcessInstanceDataCollection and
 * ProcessInstanceDataObject, and then picks one instance per counter according to the category
 * type.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using WiFi.Core.Api.Oids.Sender;
using WiFi.Core.Api.Oids.Sender.Imp;
using PRINEREL.PcwData.Net.Data;

namespace PRINEREL.WiFiMonitor.Net.Service
{
    public class PCWCounter : IPCWCounter
    {
        /// <summary>
        /// Returns the description of the first interface that passes the OID sender's device check
        /// and has a non-empty GUID, with "(R)" changed to "[R]" and "#" to "_", so "Adapter(R) #2"
        /// becomes "Adapter[R] _2". Returns null when nothing matches or on any exception, and
        /// disposes the client in every case.
        /// </summary>
        public string getWlanInterfaceDscrp()
        {
            WlanClient client = null;
            try
            {
                client = new WlanClient(false);
                IEnumerable <IWlanClient.IWlanInterface> interfaces = client.Interfaces.ToList().Where(i => WifiOidSender.IsIntelWifiDevice(i.InterfaceDescription));
                IWlanClient.IWlanInterface wlanInterface = interfaces?.FirstOrDefault(inf => !inf.InterfaceGuid.Equals(Guid.Empty));
                string interfaceDescription = wlanInterface?.InterfaceDescription.Replace("(R)", "[R]");
                interfaceDescription = interfaceDescription?.Replace("#", "_");
                return interfaceDescription;                
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                client?.Dispose();
            }
        }

        /// <summary>
        /// For counters computed from two samples, the first NextValue call on a new
        /// PerformanceCounter returns 0.
        /// </summary>
        public float getTptCntrNextValue(PerformanceCounter tptCntr)
        {
            return tptCntr.NextValue();
        }

        /// <summary>
        /// Returns an empty list when the category does not exist or when its type is neither
        /// single-instance nor multi-instance, because the switch has no other case.
        /// </summary>
        public List<PCWCounterData> WifiMonitorPCW(string categoryName)
        {
            var countersCollection = new Dictionary<string, CounterInstanceData[]>();
            var counterList = new List<PCWCounterData>();
            if (PerformanceCounterCategory.Exists(categoryName))
            {
                var pCounterCategory = new PerformanceCounterCategory(categoryName);
                InstanceDataCollectionCollection id;
                // ReadCategory takes one snapshot of all counters and their instances, so every
                // entry comes from the same read.
                id = pCounterCategory.ReadCategory();

                var keys = id.Keys;
                var counterNames = new string[keys.Count];
                keys.CopyTo(counterNames, 0);

                var counters = id.Values;
                var counterInstances = new InstanceDataCollection[counters.Count];
                counters.CopyTo(counterInstances, 0);

                // Both arrays are copied from the same collection, so index i refers to the same
                // counter in counterNames and counterInstances.
                for (int i = 0; i < counterNames.Length; i++)
                {
                    var counterDataValues = ProcessInstanceDataCollection(counterInstances[i]);
                    // Counters with no instances are skipped, so the Value[0] and FirstOrDefault
                    // lookups below never see an empty array.
                    if (counterDataValues.Length > 0)
                    {
                        // Keyed by the counter's own name; a repeated name would overwrite the
                        // earlier entry.
                        countersCollection[counterInstances[i].CounterName] = counterDataValues;
                    }
                }
                if (countersCollection != null)
                {
                    // Orders counters by name, so the output order does not depend on the order
                    // they were read in.
                    var counterTypes = from counterC in countersCollection orderby counterC.Key select counterC;
                    switch (pCounterCategory.CategoryType)
                    {
                        case PerformanceCounterCategoryType.SingleInstance:
                            {
                                foreach (var counter in counterTypes)
                                {
                                    // A single-instance counter's only instance is taken at index
                                    // 0.
                                    var counterInstance = counter.Value[0];
                                    PCWCounterData pCounter = new PCWCounterData
                                    {
                                        CounterName = counter.Key,
                                        RawValue = counterInstance.RawValue,
                                        Timestamp = counterInstance.Timestamp
                                    };
                                    counterList.Add(pCounter);
                                }
                                break;
                            }

                        case PerformanceCounterCategoryType.MultiInstance:
                            {
                                foreach (var counter in counterTypes)
                                {
                                    // Counters with no instance name containing "Wifi" or
                                    // "Wi-Fi" are left out.
                                    var counterInstance = counter.Value.FirstOrDefault(c => { return (c.InstanceName.Contains("Wifi") || c.InstanceName.Contains("Wi-Fi")); });
                                    // The match is case-sensitive, so an instance named "WiFi"
                                    // does not qualify; only the first match for each counter is
                                    // used.
                                    if (counterInstance == null)
                                    {
                                        continue;
                                    }
                                    PCWCounterData pCounter = new PCWCounterData
                                    {
                                        CounterName = counter.Key,
                                        RawValue = counterInstance.RawValue,
                                        Timestamp = counterInstance.Timestamp
                                    };
                                    counterList.Add(pCounter);
                                }
                                break;
                            }
                    }
                }
            }
            return counterList;
        }

        /// <summary>
        /// Copies the raw value, the instance name and the sample's timestamp into the plain data
        /// type.
        /// </summary>
        CounterInstanceData ProcessInstanceDataObject(InstanceData instData)
        {
            return new CounterInstanceData
            {
                RawValue = instData.RawValue,
                InstanceName = instData.InstanceName,
                Timestamp = instData.Sample.TimeStamp
            };
        }

        /// <summary>
        /// Converts every instance of one counter, in the order of the collection's values; the
        /// result is empty when the counter has no instances.
        /// </summary>
        CounterInstanceData[] ProcessInstanceDataCollection(InstanceDataCollection idCol)
        {
            var keys = idCol.Keys;
            var instanceNames = new string[keys.Count];
            keys.CopyTo(instanceNames, 0);

            var values = idCol.Values;
            var total_data = new InstanceData[values.Count];
            values.CopyTo(total_data, 0);

            var c_data = new CounterInstanceData[total_data.Length];
            for (int k = 0; k < total_data.Length; k++)
            {
                c_data[k] = ProcessInstanceDataObject(total_data[k]);
            }

            return c_data;
        }
    }
}
