namespace Etw.Core.Api.DataCollector.Generic.Configuration
{
    /// <summary>
    /// Provides information needed to configure manifest provider.
    /// </summary>
    public class ManifestProviderConfiguration : ProviderConfiguration
    {
    }
}
