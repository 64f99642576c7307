namespace Etw.Core.Api.DataCollector.Generic.Configuration
{
    /// <summary>
    /// Provides information needed to configure custom manifest provider.
    /// </summary>
    public class CustomManifestProviderConfiguration : ProviderConfiguration
    {
        /// <summary>
        /// Absolute path to provider manifest file.
        /// </summary>
        public string ManifestFilePath { get; set; }
    }
}
