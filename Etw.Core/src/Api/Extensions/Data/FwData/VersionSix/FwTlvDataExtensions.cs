/*
 * Turns firmware TLV records into flat entries. A static map from source number to display name is
 * loaded once from the assembly's config file. Records are first merged while consecutive ones
 * share a source, and then each payload is walked as type, size and value triples. Each entry gets
 * the mapped name, or the source number as text.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using Etw.Core.Api.WiFi.Data.FwData.VersionSix.Tlv;

namespace Etw.Core.Api.Extensions.Data.FwData.VersionSix
{
    public static class FwTlvDataExtensions
    {
        private static readonly IDictionary<uint, string> TlvSourcesNamesMap;
        private const string TlvSourcesNamesConfig = "TlvSourcesNamesConfig";

        static FwTlvDataExtensions()
        {
            TlvSourcesNamesMap = new Dictionary<uint, string>();

            // The setting is read as pairs like 3:Name separated by semicolons; a later pair with
            // the same number replaces an earlier one, and a number that uint.Parse rejects makes
            // type initialization fail.
            var appSettings = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location)
                .AppSettings.Settings;

            if (appSettings.AllKeys.Contains(TlvSourcesNamesConfig))
            {
                foreach (
                    var pair in appSettings[TlvSourcesNamesConfig].Value.Split(new[] { ";" },
                        StringSplitOptions.RemoveEmptyEntries))
                {
                    var sourceAndName = pair.Split(new[] { ":" }, StringSplitOptions.RemoveEmptyEntries);

                    TlvSourcesNamesMap[uint.Parse(sourceAndName[0])] = sourceAndName[1];
                }
            }
        }

        public static IEnumerable<FwTlvDataEntry> ToTlvDataEntries(this IEnumerable<FwTlvData> tlvDatas)
        {
            var tlvDataEntries = new List<FwTlvDataEntry>();
            // Consecutive records of the same source are merged into one before their entries are
            // read.
            var tlvDatasAsList = tlvDatas.Aggregate(new List<FwTlvData>(), (merged, current) =>
            {
                // Example: sources A, A, B, A give three records, the first A holding both A
                // payloads; the last A stays separate because B sits between.
                if (merged.Any() && merged.Last().TlvSource == current.TlvSource)
                    merged[merged.Count - 1] = MergeTlvDataSameSource(merged.Last(), current);
                else
                    merged.Add(current);
                return merged;
            });

            foreach (var fwTlvData in tlvDatasAsList)
            {
                string GetSourceName()
                {
                    return TlvSourcesNamesMap.ContainsKey(fwTlvData.TlvSource)
                        ? TlvSourcesNamesMap[fwTlvData.TlvSource]
                        : fwTlvData.TlvSource.ToString();
                }

                var data = fwTlvData.Data.ToArray();

                // Each step reads a 4-byte type and a 4-byte size, then that many value bytes, so
                // with type 1 and size 2 the index advances by 10. Fewer than 8 remaining bytes
                // make BitConverter throw.
                for (var index = 0; index < data.Length;)
                {
                    var dataType = BitConverter.ToUInt32(data, index);
                    index += 4;
                    var dataSize = BitConverter.ToUInt32(data, index);
                    index += 4;
                    // If fewer bytes remain than the size says, Value is shorter than Length, and
                    // the index passes the end, which ends the loop.
                    var dataValue = data.Skip(index).Take((int)dataSize).ToArray();
                    index += (int)dataSize;

                    tlvDataEntries.Add(new FwTlvDataEntry
                                       {
                                           Source = fwTlvData.TlvSource,
                                           SourceName = GetSourceName(),
                                           Type = dataType,
                                           Length = dataSize,
                                           Value = dataValue
                                       });
                }
            }

            return tlvDataEntries;
        }

        internal static FwTlvData MergeTlvDataSameSource(FwTlvData previous, FwTlvData current)
        {
            // Records of different sources are not merged; the current one is returned unchanged.
            if (previous.TlvSource != current.TlvSource)
            {
                return current;
            }

            var mergedData = new List<byte>();
            mergedData.AddRange(BitConverter.GetBytes(previous.TlvSource));
            mergedData.AddRange(BitConverter.GetBytes(previous.Size + current.Size));
            mergedData.AddRange(previous.Data.Concat(current.Data));

            return new FwTlvData(mergedData.ToArray());
        }
    }
}
