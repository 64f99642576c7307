#nullable enable
using HostCommandUiTypes.Api.HostCommand;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;

namespace Prinerel.YoyoHostCommands.Data.Command
{
    /// <summary>Implementation for <see cref="IGroup"/>.</summary>
    public class Group : IGroup
    {
        /// <inheritdoc/>
        [JsonProperty]
        public JValue GroupId { get; set; }

        /// <inheritdoc/>
        [JsonIgnore]
        public IEnumerable<IHostCommand> Commands { get => CommandsInternal; }

        /// <summary>Value of the <see cref="Commands"/> property.</summary>
        [JsonProperty(nameof(Commands))]
        public IEnumerable<HostCommand> CommandsInternal { get; set; } = Enumerable.Empty<HostCommand>();
    }
}
