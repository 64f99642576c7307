/*
 * Holds the marginal test options set at construction: the confidence level, which sets the
 * per-value test duration, and a full-run flag; the other two flags go to the base class.
 */
using CituInfra.Enums;

namespace CituInfra.Tests.Marginal
{
    public class MarginalTestConfiguration : TestConfigurationBase
    {
        public bool IsFullRun { get; private set; }
        public ConfidenceLevel ConfidenceLevel { get; private set; }

        public MarginalTestConfiguration(bool isNoAutomation, bool isToResetConfiguration, bool isFullRun, ConfidenceLevel confidenceLevel)
            : base(isNoAutomation, isToResetConfiguration)
        {
            IsFullRun = isFullRun;
            ConfidenceLevel = confidenceLevel;
        }
    }
}
