/*
 * Reads the marginal STEP test settings from a CituOptions object once, at construction; only the
 * step config file and the output path can be changed afterwards.
 */
using CituInfra.Enums;

namespace CituInfra.Tests.Marginal.STEP
{
    public class MarginalTestStepConfiguration : TestConfigurationBase
    {
        public bool IsFullRun { get; private set; }
        public ConfidenceLevel ConfidenceLevel { get; private set; }
        public string StepConfigFile { get; set; }
        public string CsvTestOutputPath { get; set; }
        public bool IsMarginalStepBiDirectional { get; private set; }
        
        public MarginalTestStepConfiguration(CituOptions options) :
            base(options.NoAutomation, options.ResetConfig)

        {
            // Only the text true, in any letter case, enables a flag; any other text gives false,
            // and a null option string throws here.
            bool isFullRun = options.MarginalFullRun.ToLower().Equals("true");
            bool isBiDirectional = options.IsMarginalStepBiDirectional.ToLower().Equals("true");
            IsFullRun = isFullRun;
            IsMarginalStepBiDirectional = isBiDirectional;
            ConfidenceLevel = options.MarginalConfidenceLevel;
            StepConfigFile = options.StepMarginConfigFile;
            CsvTestOutputPath = options.CSVPath;
        }
    }
}
