using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Etw.Core.Api.Buffer;
using Etw.Core.Api.DataCollector.EtlFile;
using Etw.Core.DataCollector.Extensions;
using Logger.Core.Log;
using Microsoft.Diagnostics.Tracing;
using Microsoft.Diagnostics.Tracing.Parsers;

namespace Etw.Core.DataCollector.EtlFile.Dynamic
{
    /// <summary>
    /// Reads a recorded .etl file of a custom provider, decoding its events with the provider's
    /// manifest file, and returns only the events of a single provider. When Filters is not empty,
    /// only the events whose names it lists are kept.
    /// </summary>
    internal class EtlDynamicFileCollector : IEtlFileCollector
    {
        private readonly EtlFileData m_EtlFileData;

        internal EtlDynamicFileCollector(EtlFileData etlFileData)
        {
            m_EtlFileData = etlFileData;
        }

        public IEnumerable<IEtwBuffer> GatherBuffer(string dataFilePath, Guid supportedId)
        {
            if (!File.Exists(dataFilePath))
            {
                InternalLog.LogError("file: " + dataFilePath + " does not exist");
                // A missing file yields an empty sequence rather than an exception.
                return Enumerable.Empty<IEtwBuffer>();
            }

            InternalLog.LogTrace("Starting to process file: " + dataFilePath + " with manifest: " + m_EtlFileData.ManifestFilePath);
            var retBuffer = new List<EtwBuffer>();

            using (var source = new ETWTraceEventSource(dataFilePath))
            {
                if (source.EventsLost != 0)
                {
                    // Lost events are only logged; the remaining events are still collected.
                    InternalLog.LogDebug(string.Format("WARNING: there were {0} lost events", source.EventsLost));
                }

                var customProviderManifest = new ProviderManifest(m_EtlFileData.ManifestFilePath);
                customProviderManifest.ValidateManifest();
                // Manifest registration and the handler below must both be in place before Process
                // is called.
                source.Dynamic.AddDynamicProvider(customProviderManifest);

                source.Dynamic.All +=
                    data =>
                    {
                        if (supportedId == data.ProviderGuid &&
                            (!m_EtlFileData.Filters.Any() || m_EtlFileData.Filters.Contains(data.EventName)))
                        {
                            retBuffer.Add(new EtwBuffer
                            {
                                Id = (int)data.ID,
                                Version = data.Version,
                                SysDateTime = data.TimeStamp,
                                Data = data.EventData(),
                                Payloads = data.GetPayloads()
                            });
                        }
                    };

                source.Process();
                InternalLog.LogTrace("Done reading file.");
                // Process reads the file to the end before returning, so the list is complete
                // here.
                return retBuffer;
            }
        }
    }
}
