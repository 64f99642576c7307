/*
 * Lists the columns of a results CSV, and each member's Description attribute holds its header
 * text. Members have no explicit values, so inserting or reordering one shifts the integer of
 * every later column.
 */
using System.ComponentModel;

namespace CituInfra.Enums;

public enum CsvColumn
{
    [Description("Date")]
    Date,
    [Description("Test Start Time")]
    StartTime,
    [Description("CRF")]
    CRF,
    [Description("MAC")]
    MAC,
    [Description("Interface")]
    Interface,
    /// <summary>
    /// Each direction has nine columns in the same order: generated and received packets, sent and
    /// received counts for three error kinds, then PER or BER.
    /// </summary>
    [Description("#Of Generated Packets MAC->CRF")]
    GeneratedPacketsMacToCrf,
    [Description("#Of Received Packets MAC->CRF")]
    ReceivedPacketsMacToCrf,
    [Description("Correctable Errors Sent MAC->CRF")]
    InjectedCorrectableErrorsMacToCrf,
    [Description("Correctable Errors Received MAC->CRF")]
    CorrectableErrorsMacToCrf,
    [Description("Payload Errors Sent MAC->CRF")]
    InjectedPayloadErrorsMacToCrf,
    [Description("Payload Errors Received MAC->CRF")]
    ReceivedPayloadErrorsMacToCrf,
    [Description("Non Correctable Errors Sent MAC->CRF")]
    InjectedNonCorrectableErrorsMacToCrf,
    [Description("Non Correctable Errors Received MAC->CRF")]
    NonCorrectableErrorsMacToCrf,
    [Description("PER% / BER% MAC->CRF")]
    PerOrBerMacToCrf,
    [Description("#Of Generated Packets CRF->MAC")]
    GeneratedPacketsCrfToMac,
    [Description("#Of Received Packets CRF->MAC")]
    ReceivedPacketsCrfToMac,
    [Description("Correctable Errors Sent CRF->MAC")]
    InjectedCorrectableErrorsCrfToMac,
    [Description("Correctable Errors Received CRF->MAC")]
    CorrectableErrorsCrfToMac,
    [Description("Payload Errors Sent CRF->MAC")]
    InjectedPayloadErrorsCrfToMac,
    [Description("Payload Errors Received CRF->MAC")]
    ReceivedPayloadErrorsCrfToMac,
    [Description("Non Correctable Errors Sent CRF->MAC")]
    InjectedNonCorrectableErrorsCrfToMac,
    [Description("Non Correctable Errors Received CRF->MAC")]
    NonCorrectableErrorsCrfToMac,
    [Description("PER% / BER% CRF->MAC")]
    PerOrBerCrfToMac,
    /// <summary>
    /// These eight CNVio columns match the eight CnvioMarginingCrfConfigurations properties by
    /// name, though not in that class's CSV order.
    /// </summary>
    [Description("CNVio Tx Clock Delay")]
    CnvioTxClockDelay,
    [Description("CNVio Tx Clock Amplitude")]
    CnvioTxClockAmplitude,
    [Description("CNVio Tx Clock Common Level")]
    CnvioTxClockCommonLevel,
    [Description("CNVio Rx Clock Delay")]
    CnvioRxClockDelay,
    [Description("CNVio Rx Data Delay")]
    CnvioRxDataDelay,
    [Description("CNVio Rx Clock Common Level")]
    CnvioRxClockCommonLevel,
    [Description("CNVio Rx Clock Delay D0")]
    CnvioRxClockDelayD0,
    [Description("CNVio Rx Clock Delay D1")]
    CnvioRxClockDelayD1,
    [Description("CNVio Mac Rx Clock Delay D0")]
    CnvioMacRxClockDelayD0,
    [Description("CNVio Mac Rx Clock Data D0")]
    CnvioMacRxClockDataD0,
    [Description("CNVio Mac Rx Clock Delay D1")]
    CnvioMacRxClockDelayD1,
    [Description("CNVio Mac Rx Clock Data D1")]
    CnvioMacRxClockDataD1
}
