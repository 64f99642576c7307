// Stand-in for the TraceEvent package's manifest-based parser and provider manifest (ETW cannot run here).
// A parser raises All for the events its source decodes by name (see ETWTraceEventSource.Dispatch); a
// manifest gives a provider's GUID and its events' names (the symbol of each <event value="id">).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Diagnostics.Tracing.Parsers
{
    public sealed class DynamicTraceEventParser
    {
        private readonly ETWTraceEventSource m_Source;

        public DynamicTraceEventParser(ETWTraceEventSource source)
        {
            m_Source = source;
            source.AddParser(this);
        }

        public event Action<TraceEvent> All;

        public void AddDynamicProvider(ProviderManifest providerManifest)
        {
            m_Source.AddManifest(providerManifest);
        }

        internal void Raise(TraceEvent traceEvent)
        {
            All?.Invoke(traceEvent);
        }
    }

    public sealed class ProviderManifest
    {
        private readonly IDictionary<int, string> m_EventNames = new Dictionary<int, string>();

        /// <summary>
        /// Reads the first provider element of an instrumentation manifest file.
        /// </summary>
        public ProviderManifest(string manifestFilePath)
        {
            var provider = XDocument.Load(manifestFilePath).Descendants().FirstOrDefault(e => e.Name.LocalName == "provider");
            if (provider == null)
            {
                return;
            }
            Name = (string)provider.Attribute("name");
            Guid.TryParse((string)provider.Attribute("guid"), out var guid);
            Guid = guid;
            foreach (var eventElement in provider.Descendants().Where(e => e.Name.LocalName == "event"))
            {
                if (int.TryParse((string)eventElement.Attribute("value"), out var id))
                {
                    m_EventNames[id] = (string)eventElement.Attribute("symbol") ?? (string)eventElement.Attribute("name");
                }
            }
        }

        public Guid Guid { get; }

        public string Name { get; }

        /// <summary>
        /// Throws when the file names no provider with a GUID.
        /// </summary>
        public void ValidateManifest()
        {
            if (Guid == Guid.Empty)
            {
                throw new ApplicationException("The manifest holds no provider with a GUID.");
            }
        }

        internal string GetEventName(int id)
        {
            return m_EventNames.TryGetValue(id, out var name) ? name : $"{Name}/Event({id})";
        }
    }
}
