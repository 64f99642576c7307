/*
 * Defines the int-backed option codes used by the margin-test and traffic-generator structures, so
 * each enum field takes four bytes in those layouts. Every value is written out, which keeps the
 * numbers fixed if members are reordered. Several enums add alias names that reuse an existing
 * value instead of adding a new code. Where zero is named, it is what a zero-initialized structure
 * field holds, so that member acts as the default choice.
 */
namespace XvtCommandsDotNetWrapper.WifiCommands.Enums
{
    public enum XvtMarginTestDirectionV1 : int
    {
        XvtMarginTestDirectionI2R = 0,
        XvtMarginTestDirectionI2I = 1,
        XvtMarginTestDirectionR2I = 2,
        XvtMarginTestDirectionR2R = 3,
        XvtMarginTestDirectionM2S = 4,
        XvtMarginTestDirectionM2M = 5,
        XvtMarginTestDirectionS2M = 6,
        XvtMarginTestDirectionS2S = 7,
        XvtMarginTestDirectionI2S = 8,
        XvtMarginTestDirectionS2I = 9,
        // Names used by CituInfra for the same directions (transmit from the integrated side / from the remote side).
        TxRx = XvtMarginTestDirectionI2R,
        RxTx = XvtMarginTestDirectionR2I,
        /// <summary>
        /// TxRx and i2r_F00_r2i_00F both equal 0, and RxTx and r2i_F00_i2r_00F both equal 2.
        /// ToString on 0 or 2 may print any name sharing that value, while parsing any alias gives
        /// the same number.
        /// </summary>
        i2r_F00_r2i_00F = XvtMarginTestDirectionI2R,
        r2i_F00_i2r_00F = XvtMarginTestDirectionR2I
    }

    public enum XvtMarginTestExecutionV1 : int
    {
        /// <summary>
        /// This member is zero, so a zero-initialized XvtMarginTestTimingV1 selects Finite.
        /// </summary>
        XvtMarginTestExecFinite = 0,
        XvtMarginTestExecInfinite = 1
    }

    public enum XvtMarginTestMpbrBufferSelect : int
    {
        XvtMarginTestMpbrBufSelectInternalBuffUrmMode = 0,
        XvtMarginTestMpbrBufSelectInternalBuffRegularMode = 1,
        XvtMarginTestMpbrBufSelectUserProvidedBuff = 2
    }

    public enum XvtMarginTestTgtcConstantPayload : int
    {
        XvtMarginTestTgtcConstantPayloadNone = 0,
        XvtMarginTestTgtcConstantPayloadRandom = 1,
        XvtMarginTestTgtcConstantPayloadSpecificPattern = 2,
        XvtMarginTestTgtcConstantPayloadAllOne = 3,
        XvtMarginTestTgtcConstantPayloadAllZero = 4,
        XvtMarginTestTgtcConstantPayloadToggling = 5,
        XvtMarginTestTgtcConstantPayloadZeroToggleOne = 6
    }

    public enum XvtMarginTestTgtcPacketHeaderType : int
    {
        XvtMarginTestTgtcHeaderTypeNone = 0,
        XvtMarginTestTgtcHeaderTypeCdbWifiControlHp = 1,
        XvtMarginTestTgtcHeaderTypeCdbWifiDataMp = 2,
        XvtMarginTestTgtcHeaderTypeShortDebugPackets = 3,
        XvtMarginTestTgtcHeaderTypeLongDebugPackets = 4,
        XvtMarginTestTgtcHeaderTypeWifiControlHp = 5,
        XvtMarginTestTgtcHeaderTypeWifiDataMp = 6,
        XvtMarginTestTgtcHeaderTypeWigigLpControl = 7,
        XvtMarginTestTgtcHeaderTypeWifiBestEffort = 8,
        XvtMarginTestTgtcHeaderTypeEmptyPacket = 9,
        XvtMarginTestTgtcHeaderTypeLegacyDebugPacket = 10,
        XvtMarginTestTgtcHeaderTypeCrc = 11,
        XvtMarginTestTgtcHeaderTypeEot = 12,
        XvtMarginTestTgtcHeaderTypeWigigControlHp = 13,
        XvtMarginTestTgtcHeaderTypeWigigData = 14,
        XvtMarginTestTgtcHeaderTypeEotSuffix = 15
    }

    public enum XvtMarginTestTgtcPacketSubHeader : int
    {
        /// <summary>
        /// The only named value is 2; a zero-initialized SubHeader field holds 0, which has no name
        /// here.
        /// </summary>
        XvtMarginTestTgtcSubHeader = 2
    }

    public enum XvtMarginTestTgtcPayloadType : int
    {
        XvtMarginTestTgtcPayloadTypeNone = 0,
        XvtMarginTestTgtcPayloadTypeConstant = 1,
        XvtMarginTestTgtcPayloadTypeLfsr = 2,
        XvtMarginTestTgtcPayloadTypeCounter = 3
    }

    public enum XvtMarginTestTgtcPowerTransitionEnable : int
    {
        XvtMarginTestTgtcPowerTransitionNone = 0,
        XvtMarginTestTgtcPowerTransitionLph2 = 1,
        XvtMarginTestTgtcPowerTransitionDisable = 2
    }

    public enum XvtMarginTestTgtcTrafficGenMode : int
    {
        /// <summary>
        /// Numbering starts at 1, so a zero-initialized TrafficMode matches neither mode.
        /// </summary>
        XvtMarginTestTgtcTrafficGenDiscreteMode = 1,
        XvtMarginTestTgtcTrafficGenRepeatMode = 2
    }

    public enum XvtMarginTestTxSourceV1 : int
    {
        XvtMarginTestTxSourceLfsr = 0,
        XvtMarginTestTxSourceMpbr = 1,
        XvtMarginTestTxSourceTgtc = 2,
        XvtMarginTestTxSourceLfsrBiDirectional = 3,
        // Names used by CituInfra.
        Lfsr = XvtMarginTestTxSourceLfsr,
        /// <summary>
        /// Lfsr repeats 0 and Both repeats 3; the aliases add names, not codes.
        /// </summary>
        Both = XvtMarginTestTxSourceLfsrBiDirectional
    }

    public enum XvtStepMarginTestActionApiV1 : int
    {
        XvtStepMarginTestStart = 0,
        XvtStepMarginTestTerminate = 1
    }

    /// <summary>
    /// Set repeats 1; Default is 0, so a zero-initialized XvtMarginTestStepIntParamV1 carries
    /// Default with Value 0.
    /// </summary>
    public enum XvtStepMarginTestParamTypeV1 : int
    {
        XvtMarginTestParamValueDefault = 0,
        XvtMarginTestParamValueAbsolute = 1,
        XvtMarginTestParamValueOffset = 2,
        // Name used by CituInfra when it sets a value outright.
        Set = XvtMarginTestParamValueAbsolute
    }
}
