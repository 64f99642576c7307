/*
 * Settings object model with get/set properties and no logic: a root holds analyzer groups plus
 * general settings, and each group names an analyzer, lists its events and reset events, and gives
 * action groups bounded by TimeGreaterThan and TimeLessThan.
 */
namespace BTAnalyzerYaml
{
    public class ActionGroup
    {
        public string Action { get; set; }
        public string PRINERELFolderName { get; set; }
        public int TimeGreaterThan { get; set; }
        public int TimeLessThan { get; set; }
    }

    public class AnalyzerEvent
    {
        /// <summary>
        /// Typed as object, so it holds whatever value the loader produces, not only a string.
        /// </summary>
        public object Event { get; set; }
        /// <summary>
        /// These flags are strings rather than bools, so their meaning depends on how readers
        /// compare the text.
        /// </summary>
        public string RetryEventAllowed { get; set; }
        public int NextEventTimeout { get; set; }
        public string NotInOrderAllowed { get; set; }
    }

    public class Analyzers
    {
        public AnalyzersGroup[] AnalyzersGroup { get; set; }
    }

    public class AnalyzersGroup
    {
        public string AnalyzerName { get; set; }
        public string Description { get; set; }
        public AnalyzerEvent[] AnalyzerEvents { get; set; }
        public AnalyzerEvent[] AnalyzerResetEvents { get; set; }
        public ActionGroup[] ActionGroups { get; set; }
    }

    public class General
    {
        public string AnalyzersVersion { get; set; }
        public int ConsecutiveTriggerTimeAllowed { get; set; }
        public string LogType { get; set; }
        public int RssiThreshold { get; set; }
    }

    public class BTAnalyzerConf
    {
        public Analyzers Analyzers { get; set; }
        public General General { get; set; }
    }
}
