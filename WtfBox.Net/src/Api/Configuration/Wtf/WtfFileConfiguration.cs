/*
 * Pairs a parsed configuration with the path of the file it came from.
 */
using Wtf.Net.Api.Configuration.Plugin;

namespace Wtf.Net.Api.Configuration.Wtf
{
    public class WtfFileConfiguration
    {
        public WtfConfiguration WtfConfiguration { get; set; } = null!;

        public string ConfigFilePath { get; set; } = null!;
    }
}
