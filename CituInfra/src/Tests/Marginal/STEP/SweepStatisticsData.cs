/*
 * Captures one point of a STEP margin sweep as an immutable record and writes it as a CSV row. The
 * constructor takes the calibrated configuration, the requested sweep configuration and the
 * measured statistics, and stores both sets of values. It derives each offset as requested minus
 * calibrated, and reads LFSR packets, error bits, BER and sixteen histogram counters for the
 * request's direction. It then turns the histogram pairs into ratios and margins and sets a PASS
 * or FAIL verdict. ToCsvRow serializes everything in a fixed column order, and WriteCsvDataToFile
 * appends that row.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using CituInfra.Enums;
using CituInfra.Statistics.STEP;
using XvtCommandsDotNetWrapper.WifiCommands;

namespace CituInfra.Tests.Marginal.STEP;

public readonly struct SweepStatisticsData
{
    /// <summary>
    /// This is the half-width of the total delay offset window inside which a nonzero BER on an RX
    /// delay sweep counts as FAIL.
    /// </summary>
    private const int TOTAL_DELAY_MARGIN_PASS_FAIL_CRITERIA = 5;

    public string MarginType { get; }

    public BusTrafficDirectionStep Direction { get; }

    public int Offset1And4 { get; }

    public int Offset2And5 { get; }

    public int Offset3 { get; }

    public int Delay1CalibVal { get; }

    public int Delay2CalibVal { get; }

    public int Delay3CalibVal { get; }

    public int Delay4CalibVal { get; }

    public int Delay5CalibVal { get; }

    public int FineTxBiasCalibVal { get; }

    public int CoarseTxBiasCalibVal { get; }

    public int TxTermCalibVal { get; }

    public int RxTermCalibVal { get; }

    public int RbstCalibVal { get; }

    public int CbstCalibVal { get; }

    public int PmosCapCalibVal { get; }

    public int Delay1 { get; }

    public int Delay2 { get; }

    public int Delay3 { get; }

    public int Delay4 { get; }

    public int Delay5 { get; }

    public int FineTxBias { get; }

    public int CoarseTxBias { get; }

    public int TxTerm { get; }

    public int RxTerm { get; }

    public int Rbst { get; }

    public int Cbst { get; }

    public int PmosCap { get; }

    public int TotalDelayOffset { get; }

    public int AbsTotalDelayOffset { get; }

    public int FineTxBiasOffset { get; }

    public int CoarseTxBiasOffset { get; }

    public int TxTermOffset { get; }

    public int RxTermOffset { get; }

    public int CbstOffset { get; }

    public int RbstOffset { get; }

    public int PmosCapOffset { get; }

    public ulong CurrentNumOfPackets { get; }

    public ulong ErrorBits { get; }

    public double Ber { get; }

    public int PowerState { get; }

    public int Verdict { get; }

    public int VerdictSum { get; }

    public uint ReadHist00Hi { get; }

    public uint ReadHist05Hi { get; }

    public uint ReadHist10Hi { get; }

    public uint ReadHist15Hi { get; }

    public uint ReadHist20Hi { get; }

    public uint ReadHist25Hi { get; }

    public uint ReadHist30Hi { get; }

    public uint ReadHist35Hi { get; }

    public uint ReadHist00Lo { get; }

    public uint ReadHist05Lo { get; }

    public uint ReadHist10Lo { get; }

    public uint ReadHist15Lo { get; }

    public uint ReadHist20Lo { get; }

    public uint ReadHist25Lo { get; }

    public uint ReadHist30Lo { get; }

    public uint ReadHist35Lo { get; }

    public double Hist0Hi { get; }

    public double Hist1Hi { get; }

    public double Hist2Hi { get; }

    public double Hist3Hi { get; }

    public double Hist0Lo { get; }

    public double Hist1Lo { get; }

    public double Hist2Lo { get; }

    public double Hist3Lo { get; }

    public double Hist0HiMargin { get; }

    public double Hist1HiMargin { get; }

    public double Hist2HiMargin { get; }

    public double Hist3HiMargin { get; }

    public double Hist0LoMargin  { get; }

    public double Hist1LoMargin { get; }

    public double Hist2LoMargin { get; }

    public double Hist3LoMargin { get; }

    public double HistMargin { get; }

    public double HistHiLoGap { get; }

    public string IsPassOrFail { get; }

    public SweepStatisticsData(
        string marginType,
        XvtCmdMarginTestConfigResponseV1 initialConfig,
        XvtCmdMarginTestConfigRequestV1 configRequest,
        StepStatistics stats)
    {
        MarginType = marginType;
        // The request's raw direction value is cast to the STEP direction enum, and every
        // statistics lookup below is indexed by it.
        Direction = (BusTrafficDirectionStep)configRequest.Direction;

        // Offsets are requested minus calibrated: a calibrated TdcDelay1 of 10 and a requested 13
        // give Offset1And4 = 3. Offset1And4 reads only delay 1, and Offset2And5 reads only delay
        // 2.
        Offset1And4 = configRequest.Config.RxTdc.TdcDelay1.Value - initialConfig.RxTdc.TdcDelay1.Value;
        Offset2And5 = configRequest.Config.RxTdc.TdcDelay2.Value - initialConfig.RxTdc.TdcDelay2.Value;
        Offset3 = configRequest.Config.RxTdc.TdcDelay3.Value - initialConfig.RxTdc.TdcDelay3.Value;

        Delay1CalibVal = initialConfig.RxTdc.TdcDelay1.Value;
        Delay2CalibVal = initialConfig.RxTdc.TdcDelay2.Value;
        Delay3CalibVal = initialConfig.RxTdc.TdcDelay3.Value;
        Delay4CalibVal = initialConfig.RxTdc.TdcDelay4.Value;
        Delay5CalibVal = initialConfig.RxTdc.TdcDelay5.Value;
        FineTxBiasCalibVal = initialConfig.TxBias.FineBias.Value;
        CoarseTxBiasCalibVal = initialConfig.TxBias.CoarseBias.Value;
        TxTermCalibVal = initialConfig.TxTerm.Value;
        RxTermCalibVal = initialConfig.RxTerm.Value;
        RbstCalibVal = initialConfig.TxEqualizer.TxEqualizerRbst.Value;
        CbstCalibVal = initialConfig.TxEqualizer.TxEqualizerCbst.Value;
        PmosCapCalibVal = initialConfig.RxPmosCap.Value;

        Delay1 = configRequest.Config.RxTdc.TdcDelay1.Value;
        Delay2 = configRequest.Config.RxTdc.TdcDelay2.Value;
        Delay3 = configRequest.Config.RxTdc.TdcDelay3.Value;
        Delay4 = configRequest.Config.RxTdc.TdcDelay4.Value;
        Delay5 = configRequest.Config.RxTdc.TdcDelay5.Value;
        FineTxBias = configRequest.Config.TxBias.FineBias.Value;
        CoarseTxBias = configRequest.Config.TxBias.CoarseBias.Value;
        TxTerm = configRequest.Config.TxTerm.Value;
        RxTerm = configRequest.Config.RxTerm.Value;
        Rbst = configRequest.Config.TxEqualizer.TxEqualizerRbst.Value;
        Cbst = configRequest.Config.TxEqualizer.TxEqualizerCbst.Value;
        PmosCap = configRequest.Config.RxPmosCap.Value;

        // The offsets are summed with sign: +3, -1 and +2 give TotalDelayOffset 4, while +3, -3
        // and 0 give 0.
        TotalDelayOffset = Offset1And4 + Offset2And5 + Offset3;
        AbsTotalDelayOffset = Math.Abs(TotalDelayOffset);
        
        FineTxBiasOffset = configRequest.Config.TxBias.FineBias.Value - initialConfig.TxBias.FineBias.Value;
        CoarseTxBiasOffset = configRequest.Config.TxBias.CoarseBias.Value - initialConfig.TxBias.CoarseBias.Value;
        TxTermOffset = configRequest.Config.TxTerm.Value - initialConfig.TxTerm.Value;
        RxTermOffset = configRequest.Config.RxTerm.Value - initialConfig.RxTerm.Value;
        RbstOffset = configRequest.Config.TxEqualizer.TxEqualizerRbst.Value - initialConfig.TxEqualizer.TxEqualizerRbst.Value;
        CbstOffset = configRequest.Config.TxEqualizer.TxEqualizerCbst.Value - initialConfig.TxEqualizer.TxEqualizerCbst.Value;
        PmosCapOffset = configRequest.Config.RxPmosCap.Value - initialConfig.RxPmosCap.Value;

        // Packet count, error bits and BER all come from the LFSR traffic of the chosen direction.
        CurrentNumOfPackets = stats[Direction][BusTrafficTypeStep.Lfsr].ToStepPacketStatistics().NumberOf16BtuPackets;
        ErrorBits = stats[Direction][BusTrafficTypeStep.Lfsr].ToStepPacketStatistics().ErrorBits;
        Ber = stats[Direction][BusTrafficTypeStep.Lfsr].ToStepPacketStatistics().Ber;
        // These three fields are always zero in this constructor, yet they still fill CSV columns.
        PowerState = 0;
        Verdict = 0;
        VerdictSum = 0;
        // Histogram slots 0 to 7 fill the Hi counters and slots 8 to 15 fill the Lo counters, so
        // the direction's histogram needs at least sixteen entries.
        ReadHist00Hi = stats[Direction].Histograms[0];
        ReadHist05Hi = stats[Direction].Histograms[1];
        ReadHist10Hi = stats[Direction].Histograms[2];
        ReadHist15Hi = stats[Direction].Histograms[3];
        ReadHist20Hi = stats[Direction].Histograms[4];
        ReadHist25Hi = stats[Direction].Histograms[5];
        ReadHist30Hi = stats[Direction].Histograms[6];
        ReadHist35Hi = stats[Direction].Histograms[7];
        ReadHist00Lo = stats[Direction].Histograms[8];
        ReadHist05Lo = stats[Direction].Histograms[9];
        ReadHist10Lo = stats[Direction].Histograms[10];
        ReadHist15Lo = stats[Direction].Histograms[11];
        ReadHist20Lo = stats[Direction].Histograms[12];
        ReadHist25Lo = stats[Direction].Histograms[13];
        ReadHist30Lo = stats[Direction].Histograms[14];
        ReadHist35Lo = stats[Direction].Histograms[15];

        // Each ratio is the second counter of a pair over the pair's sum, so 30 and 70 give 30 /
        // (30 + 70) = 0.3. When both counters are zero, the result is NaN.
        Hist0Hi = (double)ReadHist05Hi / (ReadHist05Hi + ReadHist00Hi);
        Hist1Hi = (double)ReadHist15Hi / (ReadHist15Hi + ReadHist10Hi);
        Hist2Hi = (double)ReadHist25Hi / (ReadHist25Hi + ReadHist20Hi);
        Hist3Hi = (double)ReadHist35Hi / (ReadHist35Hi + ReadHist30Hi);
        Hist0Lo = (double)ReadHist05Lo / (ReadHist05Lo + ReadHist00Lo);
        Hist1Lo = (double)ReadHist15Lo / (ReadHist15Lo + ReadHist10Lo);
        Hist2Lo = (double)ReadHist25Lo / (ReadHist25Lo + ReadHist20Lo);
        Hist3Lo = (double)ReadHist35Lo / (ReadHist35Lo + ReadHist30Lo);

        // A margin is the distance to the nearer end of 0..1. A ratio of 0.3 gives 0.3, a ratio of
        // 0.8 gives 0.5 - 0.3 = 0.2, and the peak of 0.5 comes at a ratio of 0.5.
        Hist0HiMargin = 0.5 - Math.Abs(0.5 - Hist0Hi);
        Hist1HiMargin = 0.5 - Math.Abs(0.5 - Hist1Hi);
        Hist2HiMargin = 0.5 - Math.Abs(0.5 - Hist2Hi);
        Hist3HiMargin = 0.5 - Math.Abs(0.5 - Hist3Hi);
        Hist0LoMargin = 0.5 - Math.Abs(0.5 - Hist0Lo);
        Hist1LoMargin = 0.5 - Math.Abs(0.5 - Hist1Lo);
        Hist2LoMargin = 0.5 - Math.Abs(0.5 - Hist2Lo);
        Hist3LoMargin = 0.5 - Math.Abs(0.5 - Hist3Lo);

        // HistMargin is the smallest of the eight margins; Enumerable.Min returns NaN if any
        // margin is NaN.
        HistMargin = Min(
            Hist0HiMargin,
            Hist1HiMargin,
            Hist2HiMargin,
            Hist3HiMargin,
            Hist0LoMargin,
            Hist1LoMargin,
            Hist2LoMargin,
            Hist3LoMargin);

        // The gap is the absolute difference between the sum of the four Lo ratios and the sum of
        // the four Hi ratios, e.g. 2.1 against 1.8 gives 0.3.
        HistHiLoGap = Math.Abs(Hist0Lo + Hist1Lo + Hist2Lo + Hist3Lo -
                               Hist0Hi - Hist1Hi - Hist2Hi - Hist3Hi);

        // The verdict starts as PASS and flips only when three things hold: the margin type is the
        // RX delay sweep, TotalDelayOffset is in -5..5 inclusive, and BER is above zero. A total
        // of 4 with BER 1e-9 gives FAIL. A total of 6 stays PASS whatever the BER, and any other
        // margin type always passes.
        IsPassOrFail = "PASS";
        if (marginType == MarginalTestStep.RX_DELAY_SWEEP_NAME &&
            TotalDelayOffset is >= -TOTAL_DELAY_MARGIN_PASS_FAIL_CRITERIA and <= TOTAL_DELAY_MARGIN_PASS_FAIL_CRITERIA &&
            Ber > 0)
        {
            IsPassOrFail = "FAIL";
        }
    }

    /// <summary>
    /// Any CSV header must match this fixed column order. Delays go 1, 4, 2, 5, 3 in both the
    /// calibrated and the requested group. Offset1And4 and Offset2And5 appear twice in a row before
    /// TotalDelayOffset. Every double uses the invariant culture, so the decimal point never
    /// becomes a comma. The row ends with Environment.NewLine.
    /// </summary>
    public string ToCsvRow() =>
        $"{Direction}," +
        $"{MarginType}," +
        $"{Delay1CalibVal}," +
        $"{Delay4CalibVal}," +
        $"{Delay2CalibVal}," +
        $"{Delay5CalibVal}," +
        $"{Delay3CalibVal}," +
        $"{FineTxBiasCalibVal}," +
        $"{CoarseTxBiasCalibVal}," +
        $"{TxTermCalibVal}," +
        $"{RxTermCalibVal}," +
        $"{RbstCalibVal}," +
        $"{CbstCalibVal}," +
        $"{PmosCapCalibVal}," +
        $"{Delay1}," +
        $"{Delay4}," +
        $"{Delay2}," +
        $"{Delay5}," +
        $"{Delay3}," +
        $"{FineTxBias}," +
        $"{CoarseTxBias}," +
        $"{TxTerm}," +
        $"{RxTerm}," +
        $"{Rbst}," +
        $"{Cbst}," +
        $"{PmosCap}," +
        $"{Offset1And4}," +
        $"{Offset2And5}," +
        $"{Offset3}," +
        $"{Offset1And4}," +
        $"{Offset2And5}," +
        $"{TotalDelayOffset}," +
        $"{AbsTotalDelayOffset}," +
        $"{FineTxBiasOffset}," +
        $"{CoarseTxBiasOffset}," +
        $"{TxTermOffset}," +
        $"{RxTermOffset}," +
        $"{RbstOffset}," +
        $"{CbstOffset}," +
        $"{PmosCapOffset}," +
        $"{CurrentNumOfPackets}," +
        $"{ErrorBits}," +
        $"{Ber.ToString(CultureInfo.InvariantCulture)}," +
        $"{PowerState}," +
        $"{Verdict}," +
        $"{VerdictSum}," +
        $"{ReadHist00Hi}," +
        $"{ReadHist05Hi}," +
        $"{ReadHist10Hi}," +
        $"{ReadHist15Hi}," +
        $"{ReadHist20Hi}," +
        $"{ReadHist25Hi}," +
        $"{ReadHist30Hi}," +
        $"{ReadHist35Hi}," +
        $"{ReadHist00Lo}," +
        $"{ReadHist05Lo}," +
        $"{ReadHist10Lo}," +
        $"{ReadHist15Lo}," +
        $"{ReadHist20Lo}," +
        $"{ReadHist25Lo}," +
        $"{ReadHist30Lo}," +
        $"{ReadHist35Lo}," +
        $"{Hist0Hi.ToString(CultureInfo.InvariantCulture)}," +
        $"{Hist1Hi.ToString(CultureInfo.InvariantCulture)}," +
        $"{Hist2Hi.ToString(CultureInfo.InvariantCulture)}," +
        $"{Hist3Hi.ToString(CultureInfo.InvariantCulture)}," +
        $"{Hist0Lo.ToString(CultureInfo.InvariantCulture)}," +
        $"{Hist1Lo.ToString(CultureInfo.InvariantCulture)}," +
        $"{Hist2Lo.ToString(CultureInfo.InvariantCulture)}," +
        $"{Hist3Lo.ToString(CultureInfo.InvariantCulture)}," +
        $"{Hist0HiMargin.ToString(CultureInfo.InvariantCulture)}," +
        $"{Hist1HiMargin.ToString(CultureInfo.InvariantCulture)}," +
        $"{Hist2HiMargin.ToString(CultureInfo.InvariantCulture)}," +
        $"{Hist3HiMargin.ToString(CultureInfo.InvariantCulture)}," +
        $"{Hist0LoMargin.ToString(CultureInfo.InvariantCulture)}," +
        $"{Hist1LoMargin.ToString(CultureInfo.InvariantCulture)}," +
        $"{Hist2LoMargin.ToString(CultureInfo.InvariantCulture)}," +
        $"{Hist3LoMargin.ToString(CultureInfo.InvariantCulture)}," +
        $"{HistMargin.ToString(CultureInfo.InvariantCulture)}," +
        $"{HistHiLoGap.ToString(CultureInfo.InvariantCulture)}," +
        $"{IsPassOrFail}{Environment.NewLine}";

    public void WriteCsvDataToFile(string filePath)
    {
        // Appends exactly one row and no header; File.AppendAllText creates the file if it does
        // not exist.
        File.AppendAllText(filePath, ToCsvRow());
    }

    /// <summary>
    /// Enumerable.Min throws on an empty array; the only caller passes eight values.
    /// </summary>
    private static double Min(params double[] numbers) => numbers.Min();
}
