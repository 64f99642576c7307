#nullable enable
using HostCommandUiTypes.Api.Field;
using HostCommandUiTypes.Api.HostCommand;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prinerel.YoyoHostCommands.Data.Field;

namespace Prinerel.YoyoHostCommands.Data.Command
{
    /// <summary>Implementation of <see cref="IHostCommand"/>.</summary>
    public class HostCommand : IHostCommand
    {
        /// <inheritdoc/>
        [JsonProperty]
        public JValue CmdId { get; set; }

        /// <inheritdoc/>
        [JsonIgnore]
        public ICmdField Data { get => DataInternal; }

        /// <summary>Value of the <see cref="Data"/> property.</summary>
        [JsonProperty(nameof(Data))]
        public CmdField DataInternal { get; set; }
    }
}
