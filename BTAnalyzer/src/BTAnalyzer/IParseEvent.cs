/*
 * Contract implemented by ParseEvent for renaming events from their JSON data and for reading
 * filter key values.
 */
using BTAnalyzerYaml;

namespace BTAnalyzer
{
    public interface IParseEvent
    {
        string getEventFilterValue(string compareStr, string filterKeyName);
        string ParseEventCheck(string jsonData, ref long eventTicks, ref string newJsonData, OverrideFilters overrideFilters, bool isRealTime);
        string ParseEvents(string compareStr, NewEvents[] NewEvents);
    }
}
