using CituInfra.Configurations.CRF;
using CituInfra.Enums;
using CituInfra.Modules;

namespace CituInfra.Tests
{
    /// <summary>
    /// Options shared by every test configuration.
    /// </summary>
    public abstract class TestConfigurationBase
    {
        public bool IsNoAutomation { get; private set; }
        public bool IsToResetConfiguration { get; private set; }

        protected TestConfigurationBase(bool isNoAutomation, bool isToResetConfiguration)
        {
            IsNoAutomation = isNoAutomation;
            IsToResetConfiguration = isToResetConfiguration;
        }

        /// <summary>
        /// Each bus option overwrites the bus config of its own bus type. If two options share a bus
        /// type, the last one wins.
        /// </summary>
        protected static CrfConfigurations CreateCrfConfiguration(DataPattern dataPattern, uint numberOfPackets, params BusOptions[] busesOptions)
        {
            var crfConfigurations = new CrfConfigurations
            {
                DataPattern = dataPattern,
                NumberOfPackets = numberOfPackets
            };
            foreach (var busConfiguration in busesOptions)
            {
                crfConfigurations[busConfiguration.BusType].BusConfig = busConfiguration.BusConfig;
                crfConfigurations[busConfiguration.BusType].CorrectableErrors = busConfiguration.CorrectableErrors;
                crfConfigurations[busConfiguration.BusType].NonCorrectableErrors = busConfiguration.NonCorrectableErrors;
                crfConfigurations[busConfiguration.BusType].PayloadErrors = busConfiguration.PayloadErrors;
            }
            return crfConfigurations;
        }
    }
}
