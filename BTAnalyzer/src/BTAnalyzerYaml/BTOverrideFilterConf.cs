/*
 * Settings model for renaming events, with data only: each entry maps an original event name to a
 * default name and to new names, each chosen by filters made of a key name, key type and value.
 */
namespace BTAnalyzerYaml
{
    public class EventFilters
    {
        public string FilterKeyName { get; set; }
        public int FilterKeyType { get; set; }
        public string FilterKeyVal { get; set; }
    }

    public class NewEvents
    {
        public string NewEventName { get; set; }
        public EventFilters[] EventFilters { get; set; }
    }

    public class OverrideEvents
    {
        public string OriginalEventName { get; set; }
        public string DefaultEventName { get; set; }
        public NewEvents[] NewEvents { get; set; }
    }

    public class OverrideFilters
    {
        public string OverrideVerion { get; set; }
        public OverrideEvents[] OverrideEvents { get; set; }
    }
}
