/*
 * Forwards its two flags unchanged to TestConfigurationBase and adds no members, so the base class
 * defines all configuration.
 */
using CituInfra.Statistics.CRF;
using CituInfra.Configurations.CRF;
using CituInfra.Statistics.STEP;
using XvtCommandsDotNetWrapper.WifiCommands;

namespace CituInfra.Tests.Basic
{
    public class BasicTestConfigurations : TestConfigurationBase
    {
        public BasicTestConfigurations(bool isNoAutomation, bool isToResetConfiguration) : base(isNoAutomation,
            isToResetConfiguration)
        {

        }
    }
}
