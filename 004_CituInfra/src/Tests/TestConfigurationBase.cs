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
    }
}
