/*
 * Reads a finished ETL file in one pass and returns a list of buffers, one for every event whose
 * provider GUID equals the requested one. A missing file is logged and yields an empty sequence
 * instead of an exception. The handler is attached before Process replays the file synchronously,
 * so the list is complete by the time it is returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Etw.Core.Api.Buffer;
using Etw.Core.Api.DataCollector.EtlFile;
using Etw.Core.DataCollector.Extensions;
using Logger.Core.Log;
using Microsoft.Diagnostics.Tracing;

namespace Etw.Core.DataCollector.EtlFile.Static
{
    internal class EtlStaticFileCollector : IEtlFileCollector
    {
        public IEnumerable<IEtwBuffer> GatherBuffer(string dataFilePath, Guid supportedId)
        {
            if (!File.Exists(dataFilePath))
            {
                InternalLog.LogError("file: " + dataFilePath + " does not exist");
                return Enumerable.Empty<IEtwBuffer>();
            }

            InternalLog.LogTrace("Starting to process file: " + dataFilePath);
            var retBuffer = new List<EtwBuffer>();

            using (var source = new ETWTraceEventSource(dataFilePath))
            {
                // A nonzero lost-event count is only logged at debug level; the events that remain
                // are still read.
                if (source.EventsLost != 0)
                {
                    InternalLog.LogDebug(string.Format("WARNING: there were {0} lost events", source.EventsLost));
                }

                var numberOfBadGuid = 0;
                source.AllEvents +=
                    data =>
                    {
                        // Only events from the requested provider are kept; events from every
                        // other provider are dropped here.
                        if (supportedId == data.ProviderGuid)
                        {
                            // Each buffer carries the event id, version, timestamp, raw payload
                            // bytes and parsed payload fields.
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

                // Process blocks until the whole file has been replayed through the handler above.
                source.Process();
                InternalLog.LogTrace("Total of bad GUIDs " + numberOfBadGuid);
                InternalLog.LogTrace("Done reading file.");
                return retBuffer;
            }
        }
    }
}
