/*
 * Names a signals file and its groups; it has no JSON attributes, and Groups is a read-only
 * interface view of GroupsInternal.
 */
using HostCommandUiTypes.Api.SignalAnalyzer;
using System.Collections.Generic;
using System.Linq;

namespace Prinerel.YoyoHostCommands.Data.SignalAnalyzer
{
    public class SignalsFile : ISignalsFile
    {
        public string Name { get; set; } = string.Empty;

        public IEnumerable<ISignalsGroup> Groups => GroupsInternal;

        internal IEnumerable<SignalsGroup> GroupsInternal { get; set; } = Enumerable.Empty<SignalsGroup>();
    }
}
