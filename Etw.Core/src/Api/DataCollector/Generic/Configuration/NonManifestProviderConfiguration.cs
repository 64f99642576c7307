namespace Etw.Core.Api.DataCollector.Generic.Configuration
{
    /// <summary>
    /// Provides information needed to configure non manifest provider.
    /// </summary>
    public class NonManifestProviderConfiguration : ProviderConfiguration
    {
    }
}
