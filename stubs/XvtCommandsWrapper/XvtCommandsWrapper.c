/*
 * Stand-in for the native XvtCommandsWrapper device library (a WiFi/BT combo device) that
 * XvtCommandsDotNetWrapper calls through DllImport. It behaves as one plain device: connect
 * state, versions, a MAC/RF id the suite accepts, margining values, a CRF traffic generator whose
 * counters grow with time, and STEP margin statistics with histograms. Failures are reported
 * through the error callback that every command takes last, as the real library does.
 *
 * XVT_STUB_HW_TYPE (number of OEMToolsCore.Enums.HwType) picks the chip; the default, 34, is
 * We_Be_650 (CNVIO bus); 43 is WeBz_BE_U24 (= CmbA0, STEP bus).
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>
#include <wchar.h>

typedef void (*error_callback)(const char *message);
typedef void (*app_log_callback)(int level, const char *message);
typedef void (*fw_log_callback)(const char *key, const char *message);

/* ---- structures, laid out as in WifiCommandsStructures.cs ---- */
typedef struct { uint8_t RxClockDelay, RxDataDelay, RxClockCommonLevel, TxClockDelay; uint32_t TxClockAmplitude;
                 uint8_t TxClockCommonLevel; uint8_t Reserved[3]; } XvtDphyMargining;
typedef struct { uint8_t RxClockDelayD0, RxClockDelayD1; uint8_t Reserved[2]; uint32_t TxClockAmplitude; } XvtDphyMarginingV1;
typedef struct { uint8_t RxClockDelayD0P0, RxClockDelayD0P90, RxClockDelayD1P0, RxClockDelayD1P90; } XvtDphyMarginingMac;
typedef struct { uint8_t RxClockDelay, RxDataDelay, RxClockCommonLevel, TxClockDelay, TxClockAmplitude,
                 TxClockCommonLevel, RxClockDelayD0, RxClockDelayD1; } CnvioMargining;

typedef struct { uint64_t TransmittedPackets, InjectedCorrectableErrors, InjectedNonCorrectableErrors,
                 ReceivedPackets, CorrectableErrors, NonCorrectableErrors; } XvtCrfTrafficGenStatistics;
typedef struct { uint64_t TransmittedPackets, InjectedCorrectableHeaderErrors, InjectedPayloadErrors,
                 InjectedNonCorrectableHeaderErrors, ReceivedPackets, CorrectableHeaderErrors, PayloadErrors,
                 NonCorrectableHeaderErrors; } XvtCrfTrafficGenStatisticsDphyPackets;
typedef struct { uint64_t TransmittedBursts, InjectedNonCorrectableErrors, ReceivedBits, NonCorrectableErrors; } XvtCrfTrafficGenStatisticsBitstream;
typedef struct {
    XvtCrfTrafficGenStatistics RgiMacToCrf, RgiCrfToMac, BriMacToCrf, BriCrfToMac;
    XvtCrfTrafficGenStatisticsDphyPackets DphyPacketsMacToCrf, DphyPacketsCrfToMac;
    XvtCrfTrafficGenStatisticsBitstream DphyBitstreamMacToCrf, DphyBitstreamCrfToMac;
} XvtCrfTrafficGeneratorGet;
typedef struct {
    uint8_t BriTestConfig, RgiTestConfig, DphyTestConfig, Reserved;
    uint32_t NumberOfPackets, DataPattern, RgiNumberOfInjectedCorrectableErrors, RgiNumberOfInjectedNonCorrectableErrors,
             BriNumberOfInjectedCorrectableErrors, BriNumberOfInjectedNonCorrectableErrors,
             DphyNumberOfInjectedCorrectableHeaderErrors, DphyNumberOfInjectedPayloadErrors,
             DphyNumberOfInjectedNonCorrectableHeaderErrors, BsDoutRate, BsNumberOfNonCorrectableErrors;
} XvtCrfTrafficGeneratorStart;

typedef struct { int32_t Type; int32_t Value; } StepParam;
typedef struct {
    StepParam FineBias, CoarseBias;            /* TxBias */
    StepParam TxEqualizerRbst, TxEqualizerCbst;
    StepParam TxTerm;
    StepParam TdcDelay[5];                     /* RxTdc */
    StepParam RxTerm;
    StepParam PmosN, PmosP;
    StepParam RxPmosCap;
} XvtCmdMarginTestConfigResponseV1;
typedef struct { int32_t ExecType; uint32_t PeriodsCount, PeriodDuration, PeriodsDelay; } XvtMarginTestTimingV1;
typedef struct { int32_t PayloadType, ConstantData; } XvtMarginTestPacketPayload;
typedef struct { int32_t HeaderType, SubHeader; XvtMarginTestPacketPayload Payload; } XvtMarginTestTgtcPacket;
typedef struct {
    int32_t TxSource;
    uint32_t LfsrErrorInjection, LfsrNumOfErrors;
    int32_t MpbrBufferSelect; uint32_t MpbrDataBuff[48];
    uint32_t UrmMode, ErrorInjection[4];
    XvtMarginTestTgtcPacket Header0, Header1;
    int32_t TrafficMode; uint32_t NumOfDescreteCycles, Header0Count, Header1Count; int32_t PowerState;
    uint32_t Reversepolarity;
} XvtMarginTestTxControlV1;
typedef struct {
    int32_t TestAction, Direction;
    XvtMarginTestTimingV1 TimingConfig;
    XvtMarginTestTxControlV1 TxControl;
    uint32_t IsHistRequired, IsMarginTest;
    XvtCmdMarginTestConfigResponseV1 Config;
} XvtCmdMarginTestConfigRequestV1;
typedef struct { uint32_t Counters[9]; } XvtMarginTgtcPacketErrCountersV1;
typedef struct {
    uint64_t LfsrErrorBits, LfsrNumOf16BtuPackets;
    uint64_t MpbrBtuErrors, MpbrNumOf16BtuPackets;
    XvtMarginTgtcPacketErrCountersV1 CnviErrorCounters, CnvrErrorCounters;
    uint32_t Histograms[16];
} XvtCmdRspMarginStepStatsApiV1;

/* ---- device state ---- */
enum { HW_UNKNOWN = 31, HW_WE_BE_650 = 34, HW_WEBZ_BE_U24 = 43, HW_WEBZ_HI_U24 = 46 };
enum { TX_SOURCE_MPBR = 1, PARAM_DEFAULT = 0, PARAM_ABSOLUTE = 1, PARAM_OFFSET = 2 };
#define MAX_PACKETS_PER_RUN 32767u
#define PACKETS_PER_MS 1000u
#define MAX_DELAY_VALUE 15
#define MAX_BIAS_VALUE 8
#define EYE_HALF_WIDTH 6

static int wifi_connected, bt_connected;
static app_log_callback app_log;
static fw_log_callback fw_log;

static const XvtDphyMargining default_dphy = { 3, 4, 3, 3, 7, 7, { 0, 0, 0 } };
static const XvtDphyMarginingV1 default_dphy_v1 = { 10, 12, { 0, 0 }, 8 };
static const XvtDphyMarginingMac default_dphy_mac = { 100, 110, 120, 130 };
static XvtDphyMargining dphy;
static XvtDphyMarginingV1 dphy_v1;
static XvtDphyMarginingMac dphy_mac;
static int margining_set;

static XvtCrfTrafficGeneratorStart generator;
static int generator_started, generator_running;
static double generator_start_ms, generator_stop_ms;

static const int calibration_delays[5] = { 4, 6, 8, 5, 3 };
static const int calibration_fine_bias = 4;
static XvtCmdMarginTestConfigRequestV1 step_request;
static int step_configured;

static int hw_type(void)
{
    const char *value = getenv("XVT_STUB_HW_TYPE");
    return value && *value ? atoi(value) : HW_WE_BE_650;
}

static int is_step_chip(void) { int type = hw_type(); return type >= HW_WEBZ_BE_U24 && type <= HW_WEBZ_HI_U24; }

static double now_ms(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec * 1000.0 + ts.tv_nsec / 1e6;
}

static void log_app(const char *message) { if (app_log) app_log(1, message); }

static int require_wifi(error_callback error)
{
    if (wifi_connected) return 1;
    error("Wi-Fi device is not connected");
    return 0;
}

static void reset_device(void)
{
    dphy = default_dphy;
    dphy_v1 = default_dphy_v1;
    dphy_mac = default_dphy_mac;
    margining_set = 1;
    generator_running = 0;
    generator_started = 0;
    step_configured = 0;
}

/* ---------------------------- Bluetooth ---------------------------- */
void Bt_DetectHWType(const char *address, error_callback error) { (void)address; (void)error; }
void Bt_Connect(const char *address, int type, error_callback error) { (void)address; (void)type; (void)error; bt_connected = 1; }
void Bt_Disconnect(error_callback error) { (void)error; bt_connected = 0; }
int Bt_IsConnected(error_callback error) { (void)error; return bt_connected; }
int Bt_GetHWType(error_callback error) { (void)error; return hw_type(); }
const wchar_t *Bt_GetFwVersion(error_callback error) { (void)error; return L"BT-FW 1.0.0"; }
const wchar_t *Bt_GetUscVersion(error_callback error) { (void)error; return L"BT-USC 1.0.0"; }
const wchar_t *Bt_GetFwPatchNumber(error_callback error) { (void)error; return L"0001"; }
const wchar_t *Bt_GetBDAddress(error_callback error) { (void)error; return L"00:11:22:33:44:66"; }
void Bt_EnableBTPowerOn(error_callback error) { if (!bt_connected) error("Bluetooth device is not connected"); }
void Bt_DisableActivePark(error_callback error) { if (!bt_connected) error("Bluetooth device is not connected"); }

/* ------------------------------- NVM ------------------------------- */
void Nvm_SetNvmCommands(int type, error_callback error) { (void)type; (void)error; }
void Nvm_Init(int type, int bt, int wifi, const char *repository, error_callback error) { (void)type; (void)bt; (void)wifi; (void)repository; (void)error; }
void Nvm_LoadNvmComponent(int type, error_callback error) { (void)type; (void)error; }
const wchar_t *Nvm_GetMacAddressWFPM(error_callback error) { (void)error; return L"00:11:22:33:44:55"; }

/* ------------------------------ Wi-Fi ------------------------------ */
void Wifi_SetDeviceId(const char *address, error_callback error) { (void)address; (void)error; }
void Wifi_CheckDriverUscCompatibility(const char *address, error_callback error) { (void)address; (void)error; }
void Wifi_SetWifiBtCommands(int type, error_callback error) { (void)type; (void)error; }
void Wifi_SetLogDataCallback(app_log_callback app, fw_log_callback fw) { app_log = app; fw_log = fw; }
void Wifi_ConnectRemoteWifi(const char *address, int no_tx_calibrations, int no_operational_image, error_callback error)
{
    (void)address; (void)no_tx_calibrations; (void)no_operational_image; (void)error;
    reset_device();
    wifi_connected = 1;
    log_app("Stand-in device connected");
    if (fw_log) fw_log("FwInfo", "Stand-in firmware is up");
}
void Wifi_Disconnect(int stop_xvt_mode, error_callback error) { (void)stop_xvt_mode; (void)error; wifi_connected = 0; generator_running = 0; }
int Wifi_IsConnected(error_callback error) { (void)error; return wifi_connected; }
int Wifi_GetHwType(error_callback error) { (void)error; return hw_type(); }
uint32_t Wifi_GetDeviceID(error_callback error) { (void)error; return 0x2725; }
uint32_t Wifi_GetSubsystemID(error_callback error) { (void)error; return 0x0024; }
uint32_t Wifi_GetVendorID(error_callback error) { (void)error; return 0x8086; }
uint32_t Wifi_GetSubVendorID(error_callback error) { (void)error; return 0x8086; }
uint32_t Wifi_GetWifiMacType(error_callback error) { (void)error; return 10; /* Typhoon */ }
uint16_t Wifi_GetWifiMacIdType(error_callback error) { (void)error; return 0x42; }
uint32_t Wifi_GetWifiRfType(error_callback error) { (void)error; return 0x111; }
const wchar_t *Wifi_GetFwVersion(error_callback error) { (void)error; return L"FW 89.0.1"; }
const wchar_t *Wifi_GetDriverVersion(error_callback error) { (void)error; return L"Driver 23.10.0"; }
const wchar_t *Wifi_GetUscVersion(error_callback error) { (void)error; return L"USC 2.4.0"; }
const wchar_t *Wifi_GetOemVersion(error_callback error) { (void)error; return L"OEM 1.2.3"; }
void Wifi_InitDriver(error_callback error) { if (require_wifi(error)) reset_device(); }
void Wifi_Reset(error_callback error) { if (require_wifi(error)) reset_device(); }
void Wifi_ResetSilentMode(error_callback error) { require_wifi(error); }

XvtDphyMargining Wifi_GetDphyMargining(error_callback error) { require_wifi(error); return dphy; }
XvtDphyMarginingV1 Wifi_GetDphyMarginingV1(error_callback error) { require_wifi(error); return dphy_v1; }
XvtDphyMarginingMac Wifi_GetDphyMarginingMac(error_callback error) { require_wifi(error); return dphy_mac; }
void Wifi_SetDphyMargining(XvtDphyMargining value, error_callback error) { if (require_wifi(error)) dphy = value; }
void Wifi_SetDphyMarginingV1(XvtDphyMarginingV1 value, error_callback error) { if (require_wifi(error)) dphy_v1 = value; }
void Wifi_SetDphyMarginingMac(XvtDphyMarginingMac value, error_callback error) { if (require_wifi(error)) dphy_mac = value; }
CnvioMargining Wifi_GetCnvioMarginingConfig(error_callback error)
{
    CnvioMargining value = { dphy.RxClockDelay, dphy.RxDataDelay, dphy.RxClockCommonLevel, dphy.TxClockDelay,
                             (uint8_t)dphy.TxClockAmplitude, dphy.TxClockCommonLevel, dphy_v1.RxClockDelayD0, dphy_v1.RxClockDelayD1 };
    require_wifi(error);
    return value;
}
void Wifi_SetCnvioMarginingConfig(CnvioMargining value, error_callback error)
{
    if (!require_wifi(error)) return;
    dphy.RxClockDelay = value.RxClockDelay; dphy.RxDataDelay = value.RxDataDelay;
    dphy.RxClockCommonLevel = value.RxClockCommonLevel; dphy.TxClockDelay = value.TxClockDelay;
    dphy.TxClockAmplitude = value.TxClockAmplitude; dphy.TxClockCommonLevel = value.TxClockCommonLevel;
    dphy_v1.RxClockDelayD0 = value.RxClockDelayD0; dphy_v1.RxClockDelayD1 = value.RxClockDelayD1;
}

/* ---------------------- CRF traffic generator ---------------------- */
static int distance(int value, int reference) { return value > reference ? value - reference : reference - value; }

/* CNVIO packets are lost once a margining value is more than 3 steps from its default: 1 % per step. */
static double cnvio_loss(void)
{
    int d = 0, limit = 3;
    int values[][2] = {
        { dphy.RxClockDelay, default_dphy.RxClockDelay }, { dphy.RxDataDelay, default_dphy.RxDataDelay },
        { dphy.RxClockCommonLevel, default_dphy.RxClockCommonLevel }, { dphy.TxClockDelay, default_dphy.TxClockDelay },
        { (int)dphy.TxClockAmplitude, (int)default_dphy.TxClockAmplitude }, { dphy.TxClockCommonLevel, default_dphy.TxClockCommonLevel },
        { dphy_v1.RxClockDelayD0, default_dphy_v1.RxClockDelayD0 }, { dphy_v1.RxClockDelayD1, default_dphy_v1.RxClockDelayD1 },
        { (int)dphy_v1.TxClockAmplitude, (int)default_dphy_v1.TxClockAmplitude },
        { dphy_mac.RxClockDelayD0P0, default_dphy_mac.RxClockDelayD0P0 }, { dphy_mac.RxClockDelayD0P90, default_dphy_mac.RxClockDelayD0P90 },
        { dphy_mac.RxClockDelayD1P0, default_dphy_mac.RxClockDelayD1P0 }, { dphy_mac.RxClockDelayD1P90, default_dphy_mac.RxClockDelayD1P90 } };
    for (size_t i = 0; i < sizeof values / sizeof values[0]; i++)
        if (distance(values[i][0], values[i][1]) > limit) d += distance(values[i][0], values[i][1]) - limit;
    return d >= 100 ? 1.0 : d / 100.0;
}

/* Bus config: 1 MAC->CRF, 2 CRF->MAC, 3 both (packets); 4, 5, 6 the same for bitstream. */
static int direction_enabled(uint8_t config, int crf_to_mac)
{
    int mode = config > 3 ? config - 3 : config;
    return mode == 3 || mode == (crf_to_mac ? 2 : 1);
}

static void fill_packets(XvtCrfTrafficGenStatistics *s, uint64_t sent, uint32_t correctable, uint32_t non_correctable)
{
    s->TransmittedPackets = s->ReceivedPackets = sent;
    s->InjectedCorrectableErrors = s->CorrectableErrors = sent ? correctable : 0;
    s->InjectedNonCorrectableErrors = s->NonCorrectableErrors = sent ? non_correctable : 0;
}

void Wifi_SetCrfTrafficGeneratorStartData(XvtCrfTrafficGeneratorStart start, error_callback error)
{
    char message[128];
    if (!require_wifi(error)) return;
    if (start.NumberOfPackets > MAX_PACKETS_PER_RUN)
    {
        snprintf(message, sizeof message, "0x20103E13 Input validation assert: NumberOfPackets %u > %u",
                 start.NumberOfPackets, MAX_PACKETS_PER_RUN);
        error(message);
        return;
    }
    generator = start;
    generator_started = generator_running = 1;
    generator_start_ms = now_ms();
}

XvtCrfTrafficGeneratorGet Wifi_GetCrfTrafficGeneratorGetData(error_callback error)
{
    XvtCrfTrafficGeneratorGet data;
    memset(&data, 0, sizeof data);
    if (!require_wifi(error)) return data;
    if (!generator_started) { error("CRF traffic generator was not started"); return data; }
    usleep(2000); /* a statistics read takes the bus a couple of milliseconds */
    double elapsed = (generator_running ? now_ms() : generator_stop_ms) - generator_start_ms;
    uint64_t sent = (uint64_t)(elapsed * PACKETS_PER_MS);
    if (generator.NumberOfPackets && sent > generator.NumberOfPackets) sent = generator.NumberOfPackets;

    fill_packets(&data.RgiMacToCrf, direction_enabled(generator.RgiTestConfig, 0) ? sent : 0,
                 generator.RgiNumberOfInjectedCorrectableErrors, generator.RgiNumberOfInjectedNonCorrectableErrors);
    fill_packets(&data.RgiCrfToMac, direction_enabled(generator.RgiTestConfig, 1) ? sent : 0,
                 generator.RgiNumberOfInjectedCorrectableErrors, generator.RgiNumberOfInjectedNonCorrectableErrors);
    if (bt_connected)
    {
        fill_packets(&data.BriMacToCrf, direction_enabled(generator.BriTestConfig, 0) ? sent : 0,
                     generator.BriNumberOfInjectedCorrectableErrors, generator.BriNumberOfInjectedNonCorrectableErrors);
        fill_packets(&data.BriCrfToMac, direction_enabled(generator.BriTestConfig, 1) ? sent : 0,
                     generator.BriNumberOfInjectedCorrectableErrors, generator.BriNumberOfInjectedNonCorrectableErrors);
    }
    for (int crf_to_mac = 0; crf_to_mac < 2; crf_to_mac++)
    {
        if (!direction_enabled(generator.DphyTestConfig, crf_to_mac)) continue;
        if (generator.DphyTestConfig > 3)
        {
            XvtCrfTrafficGenStatisticsBitstream *b = crf_to_mac ? &data.DphyBitstreamCrfToMac : &data.DphyBitstreamMacToCrf;
            b->TransmittedBursts = sent;
            b->ReceivedBits = sent * 64;
            b->InjectedNonCorrectableErrors = b->NonCorrectableErrors = generator.BsNumberOfNonCorrectableErrors;
            continue;
        }
        XvtCrfTrafficGenStatisticsDphyPackets *p = crf_to_mac ? &data.DphyPacketsCrfToMac : &data.DphyPacketsMacToCrf;
        p->TransmittedPackets = sent;
        p->ReceivedPackets = sent - (uint64_t)(sent * cnvio_loss());
        p->InjectedCorrectableHeaderErrors = p->CorrectableHeaderErrors = sent ? generator.DphyNumberOfInjectedCorrectableHeaderErrors : 0;
        p->InjectedNonCorrectableHeaderErrors = p->NonCorrectableHeaderErrors = sent ? generator.DphyNumberOfInjectedNonCorrectableHeaderErrors : 0;
        p->InjectedPayloadErrors = p->PayloadErrors = sent ? generator.DphyNumberOfInjectedPayloadErrors : 0;
    }
    return data;
}

void Wifi_StopCrfTrafficGenerator(error_callback error)
{
    if (!require_wifi(error)) return;
    if (generator_running) generator_stop_ms = now_ms();
    generator_running = 0;
}

/* ------------------------- STEP margin test ------------------------- */
static int param_value(StepParam p, int calibration)
{
    return p.Type == PARAM_ABSOLUTE ? p.Value : p.Type == PARAM_OFFSET ? calibration + p.Value : calibration;
}

XvtCmdMarginTestConfigResponseV1 Wifi_StepMarginTestConfig(XvtCmdMarginTestConfigRequestV1 request, error_callback error)
{
    XvtCmdMarginTestConfigResponseV1 calibration;
    char message[128];
    memset(&calibration, 0, sizeof calibration);
    for (int i = 0; i < 5; i++) calibration.TdcDelay[i] = (StepParam){ PARAM_ABSOLUTE, calibration_delays[i] };
    calibration.FineBias = (StepParam){ PARAM_ABSOLUTE, calibration_fine_bias };
    calibration.CoarseBias = (StepParam){ PARAM_ABSOLUTE, 2 };
    calibration.TxEqualizerRbst = (StepParam){ PARAM_ABSOLUTE, 3 };
    calibration.TxEqualizerCbst = (StepParam){ PARAM_ABSOLUTE, 3 };
    calibration.TxTerm = calibration.RxTerm = (StepParam){ PARAM_ABSOLUTE, 5 };
    calibration.PmosN = calibration.PmosP = calibration.RxPmosCap = (StepParam){ PARAM_ABSOLUTE, 1 };

    if (!require_wifi(error)) return calibration;
    if (!is_step_chip()) { error("0x20103E16 Test not implemented: no STEP bus on this chip"); return calibration; }
    for (int i = 0; i < 5; i++)
    {
        int value = param_value(request.Config.TdcDelay[i], calibration_delays[i]);
        if (value < 0 || value > MAX_DELAY_VALUE)
        {
            snprintf(message, sizeof message, "0x20103E13 Input validation assert: TdcDelay%d = %d", i + 1, value);
            error(message);
            return calibration;
        }
    }
    int bias = param_value(request.Config.FineBias, calibration_fine_bias);
    if (bias < 0 || bias > MAX_BIAS_VALUE)
    {
        snprintf(message, sizeof message, "0x20103E13 Input validation assert: FineBias = %d", bias);
        error(message);
        return calibration;
    }
    step_request = request;
    step_configured = 1;
    return calibration;
}

XvtCmdRspMarginStepStatsApiV1 Wifi_GetStepMarginStatistics(error_callback error)
{
    XvtCmdRspMarginStepStatsApiV1 stats;
    memset(&stats, 0, sizeof stats);
    if (!require_wifi(error)) return stats;
    if (!step_configured) { error("STEP margin test was not configured"); return stats; }

    uint32_t periods = step_request.TimingConfig.PeriodsCount ? step_request.TimingConfig.PeriodsCount : 1;
    uint32_t duration = step_request.TimingConfig.PeriodDuration ? step_request.TimingConfig.PeriodDuration : 100;
    uint64_t packets = (uint64_t)periods * duration * 1000;

    /* Bit errors appear once the receive delays leave the eye around the calibrated values. */
    int offset = 0;
    for (int i = 0; i < 3; i++) offset += param_value(step_request.Config.TdcDelay[i], calibration_delays[i]) - calibration_delays[i];
    int outside = distance(offset, 0) - EYE_HALF_WIDTH;
    uint64_t error_bits = outside > 0 ? (uint64_t)outside * 10 : 0;

    if (step_request.TxControl.TxSource == TX_SOURCE_MPBR)
    {
        stats.MpbrNumOf16BtuPackets = packets;
        stats.MpbrBtuErrors = error_bits;
    }
    else
    {
        stats.LfsrNumOf16BtuPackets = packets;
        stats.LfsrErrorBits = error_bits;
    }
    for (int i = 0; i < 16; i++) stats.Histograms[i] = (uint32_t)(packets >> (i < 8 ? 8 - i : i - 7));
    return stats;
}
