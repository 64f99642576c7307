using System.Collections.Generic;

namespace PRINEREL.HciService.Net.Service
{
    /// <summary>
    /// One provider's entry of the SetConfig JSON: its event rules by number, or null to pass every
    /// event of the provider.
    /// </summary>
    public class ProviderDetails
    {
        public Dictionary<int, FilterClass> Events { get; set; }
    }

    /// <summary>
    /// An event rule: the event name (empty for any), the name to log it under, and the payload
    /// filters that must all pass.
    /// </summary>
    public class FilterClass
    {
        public string EventName { get; set; }

        public string EventAlias { get; set; }

        public Dictionary<int, FilterKeyClass> EventFilters { get; set; }
    }

    /// <summary>
    /// A test of one payload field, compared as text.
    /// </summary>
    public class FilterKeyClass
    {
        public enum FilterKeyTypeEnum
        {
            Exist,
            Equals,
            StartsWith,
            Contains,
            EndsWith,
            RegEx
        }

        public string FilterKeyName { get; set; }

        public FilterKeyTypeEnum FilterKeyType { get; set; }

        public string FilterKeyVal { get; set; }
    }
}
