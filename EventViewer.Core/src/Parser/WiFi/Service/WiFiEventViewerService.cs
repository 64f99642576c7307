/*
 * Converts an event log dump into a text report beside it. It reads every record with
 * EventLogReader and keeps those whose provider name contains "NETw". Each kept record becomes a
 * LogEntry whose payload is its first byte-array property. The list then goes to EventParser with
 * a single TableLogger writing a .txt file of the same base name.
 */
using Types.Extensions.String;
using EventViewer.Core.API.Service.WiFi;
using EventViewer.Core.Imp.Logger.Table;
using EventViewer.Core.Imp.Parser.WiFi.Events;
using System;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Linq;

namespace EventViewer.Core.Imp.Parser.WiFi.Service
{
    internal class WiFiEventViewerService : IWiFiEventViewerService
    {
        public FileInfo ParseEventViewerFile(FileInfo eventViewerFile)
        {
            // The extension check is case-sensitive, so a name ending in ".EVTX" is rejected.
            if (eventViewerFile.Extension != ".evtx" && eventViewerFile.Extension != ".evt")
            {
                throw new ArgumentException("eventViewerFile is not a valid event viewer dump file");
            }
        
            var eventFilePath = eventViewerFile.FullName.AlignFilePathToLongPath();
            // For example, wifi.evtx produces wifi.txt in the same folder.
            var outputFilePath = Path.ChangeExtension(eventFilePath, ".txt");

            var entries = new System.Collections.Generic.List<Imp.EventLog.LogEntry>();
            var parser = new EventParser();
            using (var reader = new EventLogReader(eventFilePath, PathType.FilePath))
            {
                var eventRecord = reader.ReadEvent();
                while (eventRecord != null)
                {
                    // This applies the same provider filter as EventParser, but earlier, so
                    // unrelated records never become entries.
                    if (eventRecord.ProviderName.IndexOf("NETw", StringComparison.OrdinalIgnoreCase) < 0)
                    {
                        eventRecord = reader.ReadEvent();
                        continue;
                    }

                    // A record with no byte-array property gets an empty payload, which
                    // EventParser later drops because it is 40 bytes or shorter.
                    var payload = (byte[])(eventRecord.Properties.FirstOrDefault(prop => prop.Value is byte[])?.Value ??
                                           Array.Empty<byte>());

                    // TimeCreated is nullable, so .Value throws for a record with no creation
                    // time.
                    entries.Add(new Imp.EventLog.LogEntry(
                        eventRecord.ProviderName,
                        eventRecord.Id,
                        payload,
                        eventRecord.TimeCreated.Value
                    ));
                    eventRecord = reader.ReadEvent();
                }
            }

            // If no records match, no output file is created and null is returned.
            if (!entries.Any())
            {
                return null;
            }
            
            // FileMode.Create overwrites an existing report of the same name.
            using (var fs = new FileStream(outputFilePath, FileMode.Create))
            {
                // Parse writes the whole report through this one logger before the using block
                // closes the stream.
                parser.Parse(entries, new[] { new TableLogger(fs) });
                return new FileInfo(outputFilePath);
            }
        }
    }
}
