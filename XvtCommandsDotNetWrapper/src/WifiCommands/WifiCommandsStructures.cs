/*
 * Lays out parameter and result blocks for margin tests, the CRF traffic generator and margining
 * as plain structs with the default sequential marshaling layout. Field order, field types and
 * fixed array sizes therefore set every byte offset seen across the native boundary. Enum fields
 * are int-backed and take four bytes, ulong counters take eight and align to eight, and nested
 * structs sit inline rather than behind pointers. A margin-test request embeds a full
 * XvtCmdMarginTestConfigResponseV1, and its TX control block carries settings for every TX source
 * at once. Fixed-size arrays use ByValArray, so they are copied inline at their declared length.
 */
using System;
using System.Runtime.InteropServices;
using XvtCommandsDotNetWrapper.WifiCommands.Enums;

namespace XvtCommandsDotNetWrapper.WifiCommands
{
    /// <summary>
    /// Neither log delegate carries an UnmanagedFunctionPointer attribute, unlike
    /// CommandExceptionMsgDelegate, so when marshaled to native code they use the platform default
    /// convention.
    /// </summary>
    public delegate void ApplicationLogDelegate(int logLevel, string message);
    public delegate void FwLogDelegate(string key, string message);

    /// <summary>
    /// Totals 428 bytes: 4 + 4 for the two enums, 16 for timing, 284 for TX control, 4 + 4 for the
    /// two uint flags, then 112 for Config. The flags are 32-bit integers, not bools.
    /// </summary>
    public struct XvtCmdMarginTestConfigRequestV1
    {
        public XvtStepMarginTestActionApiV1 TestAction;
        public XvtMarginTestDirectionV1 Direction;
        public XvtMarginTestTimingV1 TimingConfig;
        public XvtMarginTestTxControlV1 TxControl;
        public uint IsHistRequired;
        public uint IsMarginTest;
        public XvtCmdMarginTestConfigResponseV1 Config;
    }

    /// <summary>
    /// Fourteen 8-byte step parameters make 112 bytes: two bias, two equalizer, one TX term, five
    /// TDC delays, one RX term, two PMOS and one PMOS cap.
    /// </summary>
    public struct XvtCmdMarginTestConfigResponseV1
    {
        public XvtTxBiasGroupV1 TxBias;
        public XvtTxEqualizerGroupV1 TxEqualizer;
        public XvtMarginTestStepIntParamV1 TxTerm;
        public XvtTdcDelaysGroupV1 RxTdc;
        public XvtMarginTestStepIntParamV1 RxTerm;
        public XvtMarginTestRxPmosGroupV1 RxPmos;
        public XvtMarginTestStepIntParamV1 RxPmosCap;
    }

    /// <summary>
    /// Totals 168 bytes: Lfsr 16 at offset 0, Mpbr 16 at 16, Tgtc 72 at 32 and the histogram array
    /// 64 at 104.
    /// </summary>
    public struct XvtCmdRspMarginStepStatsApiV1
    {
        public XvtLfsrResultsApiV1 Lfsr;
        public XvtMarginTestMpbrResultsV1 Mpbr;
        public XvtMarginTestTgtcResultsV1 Tgtc;

        /// <summary>
        /// Sixteen uints are copied inline, 64 bytes; reading a result back creates a 16-element
        /// array.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public uint[] Histograms;
    }

    /// <summary>
    /// Six 8-byte counters make 48 bytes; the block is reused for each Rgi and Bri direction in
    /// XvtCrfTrafficGeneratorGet.
    /// </summary>
    public struct XvtCrfTrafficGenStatistics
    {
        public ulong TransmittedPackets;
        public ulong InjectedCorrectableErrors;
        public ulong InjectedNonCorrectableErrors;
        public ulong ReceivedPackets;
        public ulong CorrectableErrors;
        public ulong NonCorrectableErrors;
    };

    /// <summary>
    /// Eight 8-byte counters, 64 bytes.
    /// </summary>
    public struct XvtCrfTrafficGenStatisticsDphyPackets
    {
        public ulong TransmittedPackets;
        public ulong InjectedCorrectableHeaderErrors;
        public ulong InjectedPayloadErrors;
        public ulong InjectedNonCorrectableHeaderErrors;

        public ulong ReceivedPackets;
        public ulong CorrectableHeaderErrors;
        public ulong PayloadErrors;
        public ulong NonCorrectableHeaderErrors;
    };

    /// <summary>
    /// Four 8-byte counters, 32 bytes.
    /// </summary>
    public struct XvtCrfTrafficGenStatisticsBitstream
    {
        public ulong TransmittedBursts;
        public ulong InjectedNonCorrectableErrors;

        public ulong ReceivedBits;
        public ulong NonCorrectableErrors;
    };

    /// <summary>
    /// Totals 384 bytes: four 48-byte Rgi/Bri blocks, two 64-byte DphyPackets blocks and two
    /// 32-byte DphyBitstream blocks, in that field order.
    /// </summary>
    public struct XvtCrfTrafficGeneratorGet
    {
        public XvtCrfTrafficGenStatistics RgiMacToCrf;
        public XvtCrfTrafficGenStatistics RgiCrfToMac;
        public XvtCrfTrafficGenStatistics BriMacToCrf;
        public XvtCrfTrafficGenStatistics BriCrfToMac;
        public XvtCrfTrafficGenStatisticsDphyPackets DphyPacketsMacToCrf;
        public XvtCrfTrafficGenStatisticsDphyPackets DphyPacketsCrfToMac;
        public XvtCrfTrafficGenStatisticsBitstream DphyBitstreamMacToCrf;
        public XvtCrfTrafficGenStatisticsBitstream DphyBitstreamCrfToMac;
    };

    /// <summary>
    /// Four config bytes, with Reserved filling offset 3, put NumberOfPackets on a 4-byte boundary
    /// at offset 4. Eleven uints follow, 48 bytes in all.
    /// </summary>
    public struct XvtCrfTrafficGeneratorStart
    {
        public byte BriTestConfig;
        public byte RgiTestConfig;
        public byte DphyTestConfig;
        public byte Reserved;

        public uint NumberOfPackets;
        public uint DataPattern;
        public uint RgiNumberOfInjectedCorrectableErrors;
        public uint RgiNumberOfInjectedNonCorrectableErrors;
        public uint BriNumberOfInjectedCorrectableErrors;
        public uint BriNumberOfInjectedNonCorrectableErrors;
        public uint DphyNumberOfInjectedCorrectableHeaderErrors;
        public uint DphyNumberOfInjectedPayloadErrors;
        public uint DphyNumberOfInjectedNonCorrectableHeaderErrors;
        public uint BsDoutRate;
        public uint BsNumberOfNonCorrectableErrors;
    }



    #region  ================= Margin tests structures ================

    public struct XvtMarginTestMpbrResultsV1
    {
        public ulong BtuErrors;
        public ulong NumOf16BtuPackets;
    }

    /// <summary>
    /// Two 36-byte counter blocks, 72 bytes.
    /// </summary>
    public struct XvtMarginTestTgtcResultsV1
    {
        public XvtMarginTgtcPacketErrCountersV1 CnviErrorCounters;
        public XvtMarginTgtcPacketErrCountersV1 cnvrErrorCounters;
    }

    public struct XvtLfsrConfigV1
    {
        public uint ErrorInjection;
        public uint NumOfErrors;
    }

    /// <summary>
    /// BufferSelect plus 48 inline uints gives 196 bytes; the buffer is in the layout whatever
    /// BufferSelect holds.
    /// </summary>
    public struct XvtMpbrConfigV1
    {
        public XvtMarginTestMpbrBufferSelect BufferSelect;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 48)]
        public uint[] MpbrDataBuff;
    }

    public struct XvtMarginTestPacketPayload
    {
        public XvtMarginTestTgtcPayloadType PayloadType;
        public XvtMarginTestTgtcConstantPayload ConstantData;
    }

    /// <summary>
    /// Header type, sub-header and an 8-byte payload make 16 bytes.
    /// </summary>
    public struct XvtMarginTestTgtcPacket
    {
        public XvtMarginTestTgtcPacketHeaderType HeaderType;
        public XvtMarginTestTgtcPacketSubHeader SubHeader;
        public XvtMarginTestPacketPayload Payload;
    }

    public struct XvtMarginTestTgtcErrInject
    {
        public uint Errorinjection;
        public uint Numofrecoverableerrors;
        public uint Numofunrecoverableerrors;
        public uint Numofpayloaderrors;
    }

    public struct XvtMarginTestTgtcTrafficGenCycles
    {
        public uint Header0Count;
        public uint Header1Count;
        public XvtMarginTestTgtcPowerTransitionEnable PowerState;
    }

    /// <summary>
    /// Mode, cycle count and a 12-byte cycle block make 20 bytes.
    /// </summary>
    public struct XvtMarginTestTgtcConfig
    {
        public XvtMarginTestTgtcTrafficGenMode TrafficMode;
        public uint NumOfDescreteCycles;
        public XvtMarginTestTgtcTrafficGenCycles Cycle;
    }

    /// <summary>
    /// Totals 72 bytes: UrmMode 4, error injection 16, two 16-byte headers and 20 bytes of traffic
    /// settings.
    /// </summary>
    public struct XvtMarginTestTgtcConfigV1
    {
        public uint UrmMode;
        public XvtMarginTestTgtcErrInject ErrorInjection;
        public XvtMarginTestTgtcPacket Header0;
        public XvtMarginTestTgtcPacket Header1;
        public XvtMarginTestTgtcConfig ConfigTraffic;
    }

    /// <summary>
    /// Four 4-byte fields, 16 bytes.
    /// </summary>
    public struct XvtMarginTestTimingV1
    {
        public XvtMarginTestExecutionV1 ExecType;
        public uint PeriodsCount;
        public uint PeriodDuration;
        public uint PeriodsDelay;
    }

    /// <summary>
    /// Holds Lfsr (8), Mpbr (196) and Tgtc (72) settings side by side regardless of TxSource, plus
    /// 4-byte source and polarity fields, 284 bytes.
    /// </summary>
    public struct XvtMarginTestTxControlV1
    {
        public XvtMarginTestTxSourceV1 TxSource;
        public XvtLfsrConfigV1 lfsrConfig;
        public XvtMpbrConfigV1 Mpbrconfig;
        public XvtMarginTestTgtcConfigV1 Tgtcconfig;
        public uint Reversepolarity;
    }

    /// <summary>
    /// Nine uint counters make 36 bytes; the block is used twice in XvtMarginTestTgtcResultsV1.
    /// </summary>
    public struct XvtMarginTgtcPacketErrCountersV1
    {
        public uint RxRecoveredErrorResult;
        public uint RxUnrecoveredErrorResult;
        public uint RxCrcErrorResult;
        public uint RxChecksumError;

        public uint RxCounter0AllPackets;
        public uint RxCounter1EmptyPackets;
        public uint RxCounter2Hdr0Packets;
        public uint RxCounter3Hdr1Packets;

        public uint TxCounterAllPackets;
    }

    public struct XvtTxBiasGroupV1
    {
        public XvtMarginTestStepIntParamV1 FineBias;
        public XvtMarginTestStepIntParamV1 CoarseBias;
    }

    public struct XvtTxEqualizerGroupV1
    {
        public XvtMarginTestStepIntParamV1 TxEqualizerRbst;
        public XvtMarginTestStepIntParamV1 TxEqualizerCbst;
    }

    /// <summary>
    /// Pairs Type with a signed int Value, 8 bytes; every margin step setting uses this pair.
    /// </summary>
    public struct XvtMarginTestStepIntParamV1
    {
        public XvtStepMarginTestParamTypeV1 Type;
        public int Value;
    }

    public struct XvtTdcDelaysGroupV1
    {
        public XvtMarginTestStepIntParamV1 TdcDelay1;
        public XvtMarginTestStepIntParamV1 TdcDelay2;
        public XvtMarginTestStepIntParamV1 TdcDelay3;
        public XvtMarginTestStepIntParamV1 TdcDelay4;
        public XvtMarginTestStepIntParamV1 TdcDelay5;
    }

    public struct XvtMarginTestRxPmosGroupV1
    {
        public XvtMarginTestStepIntParamV1 PmosN;
        public XvtMarginTestStepIntParamV1 PmosP;
    }

    /// <summary>
    /// Two bytes plus 2 Reserved bytes place TxClockAmplitude at offset 4, 8 bytes total.
    /// </summary>
    public struct XvtDphyMarginingV1
    {
        public byte RxClockDelayD0;
        public byte RxClockDelayD1;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] Reserved;
        public uint TxClockAmplitude;
    }

    public struct XvtLfsrResultsApiV1
    {
        public ulong ErrorBits;
        public ulong NumOf16BtuPackets;
    }
    #endregion


    #region ================== WIFI NVM commands ===========================

    //*******************************************************************
    public struct XvtDphyMargining
    {
        /// <summary>
        /// Four bytes sit at offsets 0 to 3, TxClockAmplitude at 4 and TxClockCommonLevel at 8. The
        /// 3 Reserved bytes at 9 to 11 round the struct to 12 bytes.
        /// </summary>
        public byte RxClockDelay;
        public byte RxDataDelay;
        public byte RxClockCommonLevel;
        public byte TxClockDelay;
        public uint TxClockAmplitude;
        public byte TxClockCommonLevel;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] Reserved;

    }

    /// <summary>
    /// Four bytes, no padding.
    /// </summary>
    public struct XvtDphyMarginingMac
    {
        public byte RxClockDelayD0P0;
        public byte RxClockDelayD0P90;
        public byte RxClockDelayD1P0;
        public byte RxClockDelayD1P90;
    }

    /// <summary>
    /// Eight bytes with no padding; TxClockAmplitude is a byte here but a uint in XvtDphyMargining,
    /// so copying between them narrows the value.
    /// </summary>
    public struct CnvioMargining
    {
        public byte RxClockDelay;
        public byte RxDataDelay;
        public byte RxClockCommonLevel;
        public byte TxClockDelay;
        public byte TxClockAmplitude;
        public byte TxClockCommonLevel;
        public byte RxClockDelayD0;
        public byte RxClockDelayD1;
    }
    //**********************************************************

    #endregion
}
