using System.Collections.Generic;

namespace Etw.Core.Api.DataCollector.Generic.Configuration
{
    /// <summary>
    /// Provides information needed to configure data collector.
    /// </summary>
    public abstract class GenericDataConfiguration
    {
        /// <summary>
        /// Collection of providers to include in etl file.
        /// <see cref="ProviderConfiguration"/>
        /// </summary>
        public IEnumerable<ProviderConfiguration> ProvidersConfiguration { get; set; }

        /// <summary>
        /// Session configuration.
        /// advanced, only set if needed! before use, understand each param 
        /// <see cref="SessionConfiguration"/>
        /// </summary>
        public SessionConfiguration SessionConfiguration { get; } = new SessionConfiguration();
    }
}
