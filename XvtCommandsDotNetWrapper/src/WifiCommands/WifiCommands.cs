/*
 * Wraps the library's native Wi-Fi commands as instance methods. Each method forwards its
 * arguments to a public static extern through CommandsExceptionWrapper, which appends an error
 * callback and throws DeviceCommandFailedException when the native side reports a message. The
 * constructor stores the application and firmware log delegates, hands the application delegate to
 * the wrapper's shared static field and registers both delegates with the native library.
 * SetWifiBtCommands registers them again after switching the native command set. String results
 * come back as pointers that the wrapper reads into managed strings, while struct and number
 * results are unboxed directly.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace XvtCommandsDotNetWrapper.WifiCommands
{
    public class WifiCommands
    {
        private const string DLL_NAME = "XvtCommandsWrapper";
        /// <summary>
        /// Held in fields so the delegates stay reachable for as long as this instance lives,
        /// because they are handed to the native library as callbacks in SetNativeLogCallBack.
        /// </summary>
        private readonly FwLogDelegate _fwLog;
        private readonly ApplicationLogDelegate _appLog;
        public const string FW_ERROR_KEY = "FwError";

        /// <summary>
        /// Every extern except the log registration takes the error callback as its last parameter,
        /// which the wrapper supplies. They must stay public for the wrapper's GetMethod lookup to
        /// find them.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern void Wifi_SetDeviceId(string address, CommandExceptionMsgDelegate func);


        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern void Wifi_InitDriver(CommandExceptionMsgDelegate func);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern void Wifi_Reset(CommandExceptionMsgDelegate func);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern void Wifi_ResetSilentMode(CommandExceptionMsgDelegate func);
        
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern void Wifi_CheckDriverUscCompatibility(string address, CommandExceptionMsgDelegate func);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern void Wifi_SetWifiBtCommands(int hwType, CommandExceptionMsgDelegate func);


        /// <summary>
        /// The bool return uses default marshaling, so the native result is read as a 4-byte value
        /// where zero means false.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool Wifi_IsConnected(CommandExceptionMsgDelegate func);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern void Wifi_ConnectRemoteWifi(string address, bool bNoTxCalibrations, bool bNotLoadingFWOperationalImage, CommandExceptionMsgDelegate func);
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern void Wifi_Disconnect(bool bStopXvtMode, CommandExceptionMsgDelegate func);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern int Wifi_GetHwType(CommandExceptionMsgDelegate func);
        

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint Wifi_GetDeviceID(CommandExceptionMsgDelegate func);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint Wifi_GetSubsystemID(CommandExceptionMsgDelegate func);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint Wifi_GetWifiMacType(CommandExceptionMsgDelegate func);

         [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern ushort Wifi_GetWifiMacIdType(CommandExceptionMsgDelegate func);


        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint Wifi_GetWifiRfType(CommandExceptionMsgDelegate func);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint Wifi_GetVendorID(CommandExceptionMsgDelegate func);

        /// <summary>
        /// Returns a pointer to zero-terminated text, which the generic wrapper reads four bytes
        /// per character until it meets a zero unit.
        /// </summary>
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Wifi_GetFwVersion(CommandExceptionMsgDelegate func);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Wifi_GetDriverVersion(CommandExceptionMsgDelegate func);

        [DllImport(DLL_NAME, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Wifi_GetUscVersion(CommandExceptionMsgDelegate func);


        [DllImport(DLL_NAME, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Wifi_GetOemVersion(CommandExceptionMsgDelegate func);

        /// <summary>
        /// Struct results are returned by value and boxed by reflection, so the wrapper's null
        /// check never trips for them, and the cast back to the struct type unboxes the copy.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern CnvioMargining Wifi_GetCnvioMarginingConfig(CommandExceptionMsgDelegate func);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint Wifi_GetSubVendorID(CommandExceptionMsgDelegate func);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern void Wifi_SetCnvioMarginingConfig(CnvioMargining cnvioMargining, CommandExceptionMsgDelegate func);

        /// <summary>
        /// The plain, V1 and Mac variants each have their own struct type and extern, so a
        /// variant's getter and setter must use the same struct.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern XvtDphyMargining Wifi_GetDphyMargining(CommandExceptionMsgDelegate func);


        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern XvtDphyMarginingV1 Wifi_GetDphyMarginingV1(CommandExceptionMsgDelegate func);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern XvtDphyMarginingMac Wifi_GetDphyMarginingMac(CommandExceptionMsgDelegate func);

        /// <summary>
        /// The struct is passed by value, so the native side receives a copy, and any changes it
        /// makes are not seen by the caller.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern void Wifi_SetDphyMargining(XvtDphyMargining cnvioMargining, CommandExceptionMsgDelegate func);


        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern void Wifi_SetDphyMarginingV1(XvtDphyMarginingV1 cnvioMargining, CommandExceptionMsgDelegate func);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern void Wifi_SetDphyMarginingMac(XvtDphyMarginingMac cnvioMarginingMac, CommandExceptionMsgDelegate func);


        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern XvtCrfTrafficGeneratorGet Wifi_GetCrfTrafficGeneratorGetData(CommandExceptionMsgDelegate func);


        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern void Wifi_SetCrfTrafficGeneratorStartData(XvtCrfTrafficGeneratorStart xvtCrfTrafficGeneratorStart, CommandExceptionMsgDelegate func);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern void Wifi_StopCrfTrafficGenerator(CommandExceptionMsgDelegate func);

        /// <summary>
        /// Registers the log callbacks directly, without the error wrapper, so failures here are
        /// not turned into DeviceCommandFailedException; it is the only extern declared StdCall.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern void Wifi_SetLogDataCallback(ApplicationLogDelegate appLogFunc, FwLogDelegate fwLogFunc);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern XvtCmdMarginTestConfigResponseV1 Wifi_StepMarginTestConfig(XvtCmdMarginTestConfigRequestV1 marginTestConfigRequest, CommandExceptionMsgDelegate func);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        public static extern XvtCmdRspMarginStepStatsApiV1 Wifi_GetStepMarginStatistics(CommandExceptionMsgDelegate func);

        /// <summary>
        /// Overwrites the wrapper's static log delegate for all instances, so the most recently
        /// constructed instance decides where wrapper log lines go. Registration with the native
        /// library happens last, after both fields are set.
        /// </summary>
        public WifiCommands(ApplicationLogDelegate appLogDelegate, FwLogDelegate fwLogDelegate)
        {
            _fwLog = fwLogDelegate;
            _appLog = appLogDelegate;

            CommandsExceptionWrapper.ApplicationLogDelegate = appLogDelegate;
            SetNativeLogCallBack();
        }

        /// <summary>
        /// Arguments are listed in the extern's parameter order, since reflection passes them by
        /// position and appends the error callback after them.
        /// </summary>
        public void ConnectRemoteWifi(string mDutAddress, bool noTxCalibrations, bool notLoadingFWOperationalImage)
        {
            CommandsExceptionWrapper.CallMethodWithExceptionMsgWrapper(this, "Wifi_ConnectRemoteWifi", new List<object>() { mDutAddress, noTxCalibrations, notLoadingFWOperationalImage });
        }

        /// <summary>
        /// stopXvtMode is passed straight through as the extern's only argument, ahead of the
        /// callback.
        /// </summary>
        public void Disconnect(bool stopXvtMode)
        {
            CommandsExceptionWrapper.CallMethodWithExceptionMsgWrapper(this, "Wifi_Disconnect", new List<object>() { stopXvtMode});
        }

        /// <summary>
        /// Methods that use string literals must be kept in step with the extern names by hand; a
        /// mismatch makes the wrapper throw InvalidOperationException before any native call is
        /// made.
        /// </summary>
        public void SetDeviceId(string address)
        {
            CommandsExceptionWrapper.CallMethodWithExceptionMsgWrapper(this, "Wifi_SetDeviceId", new List<object>() { address});
        }
        public void CheckDriverUscCompatibility(string address)
        {
            CommandsExceptionWrapper.CallMethodWithExceptionMsgWrapper(this, "Wifi_CheckDriverUscCompatibility", new List<object>() { address });
        }
        /// <summary>
        /// The log callbacks are registered again only after the native call returns without an
        /// error message; if the call throws, the re-registration is skipped.
        /// </summary>
        public void SetWifiBtCommands(int hwType)
        {
            CommandsExceptionWrapper.CallMethodWithExceptionMsgWrapper(this, "Wifi_SetWifiBtCommands", new List<object>() { hwType });
            SetNativeLogCallBack();
        }

        /// <summary>
        /// The returned pointer is read into a managed string; an empty native string gives an
        /// empty result, not an error.
        /// </summary>
        public string GetDriverVersion()
        {
            return CommandsExceptionWrapper.CallMethodWithExceptionMsgWrapper<string>(this, "Wifi_GetDriverVersion");
        }

        public string GetUscVersion()
        {
            return CommandsExceptionWrapper.CallMethodWithExceptionMsgWrapper<string>(this, "Wifi_GetUscVersion");
        }

        public string GetOemVersion()
        {
            return CommandsExceptionWrapper.CallMethodWithExceptionMsgWrapper<string>(this, "Wifi_GetOemVersion");
        }

        /// <summary>
        /// The native int comes back boxed and is unboxed to int, so T must match the extern's
        /// return type exactly or the cast throws InvalidCastException.
        /// </summary>
        public int GetHwType()
        {
            return CommandsExceptionWrapper.CallMethodWithExceptionMsgWrapper<int>(this, "Wifi_GetHwType");
        }

        public string GetFwVersion()
        {
            return CommandsExceptionWrapper.CallMethodWithExceptionMsgWrapper<string>(this, "Wifi_GetFwVersion");
        }

        public CnvioMargining GetCnvioMarginingConfig()
        {
            return CommandsExceptionWrapper.CallMethodWithExceptionMsgWrapper<CnvioMargining>(this, "Wifi_GetCnvioMarginingConfig");
        }
        public uint GetWifiMacType()
        {
            return CommandsExceptionWrapper.CallMethodWithExceptionMsgWrapper<uint>(this, "Wifi_GetWifiMacType");
        }
        /// <summary>
        /// The margining struct is boxed into the argument list and unboxed by reflection when it
        /// is passed to the extern.
        /// </summary>
        public void SetCnvioMarginingConfig(CnvioMargining cnvioMargining)
        {
            CommandsExceptionWrapper.CallMethodWithExceptionMsgWrapper(this, "Wifi_SetCnvioMarginingConfig", new List<Object>() { cnvioMargining });
        }

        /// <summary>
        /// Takes no arguments, so the wrapper builds a list that holds only the error callback.
        /// </summary>
        public void Reset()
        {
            CommandsExceptionWrapper.CallMethodWithExceptionMsgWrapper(this, "Wifi_Reset");
        }
        public void ResetSilentMode()
        {
            CommandsExceptionWrapper.CallMethodWithExceptionMsgWrapper(this, "Wifi_ResetSilentMode");
        }
        /// <summary>
        /// From here on, nameof ties the name to the extern, so renaming the extern keeps the
        /// lookup working.
        /// </summary>
        public void InitDriver()
        {
            CommandsExceptionWrapper.CallMethodWithExceptionMsgWrapper(this, nameof(Wifi_InitDriver));
        }
        public XvtDphyMargining GetDphyMargining()
        {
            return CommandsExceptionWrapper.CallMethodWithExceptionMsgWrapper<XvtDphyMargining>(this, nameof(Wifi_GetDphyMargining));
        }
        public XvtDphyMarginingV1 GetDphyMarginingV1()
        {
            return CommandsExceptionWrapper.CallMethodWithExceptionMsgWrapper<XvtDphyMarginingV1>(this, nameof(Wifi_GetDphyMarginingV1));
        }
        public XvtDphyMarginingMac GetDphyMarginingMac()
        {
            return CommandsExceptionWrapper.CallMethodWithExceptionMsgWrapper<XvtDphyMarginingMac>(this, nameof(Wifi_GetDphyMarginingMac));
        }
        public void SetDphyMargining(XvtDphyMargining xvtDphyMargining)
        {
            CommandsExceptionWrapper.CallMethodWithExceptionMsgWrapper(this, nameof(Wifi_SetDphyMargining), new List<Object>() { xvtDphyMargining });
        }
        public void SetDphyMarginingV1(XvtDphyMarginingV1 xvtDphyMargining)
        {
            CommandsExceptionWrapper.CallMethodWithExceptionMsgWrapper(this, nameof(Wifi_SetDphyMarginingV1), new List<Object>() { xvtDphyMargining });
        }
        public void SetDphyMarginingMac(XvtDphyMarginingMac xvtDphyMarginingMac)
        {
            CommandsExceptionWrapper.CallMethodWithExceptionMsgWrapper(this, nameof(Wifi_SetDphyMarginingMac), new List<Object>() { xvtDphyMarginingMac });
        }
        /// <summary>
        /// The traffic data struct is returned by value, so each call yields a fresh copy.
        /// </summary>
        public XvtCrfTrafficGeneratorGet GetCrfTrafficGeneratorGetData()
        {
            return CommandsExceptionWrapper.CallMethodWithExceptionMsgWrapper<XvtCrfTrafficGeneratorGet>(this, nameof(Wifi_GetCrfTrafficGeneratorGetData));
        }

        /// <summary>
        /// The unsigned value is unboxed as uint to match the extern; asking for int instead would
        /// throw at the cast.
        /// </summary>
        public uint GetDeviceID()
        {
            return CommandsExceptionWrapper.CallMethodWithExceptionMsgWrapper<uint>(this, nameof(Wifi_GetDeviceID));
        }

        public uint GetVendorID()
        {
            return CommandsExceptionWrapper.CallMethodWithExceptionMsgWrapper<uint>(this, nameof(Wifi_GetVendorID));
        }

        public uint GetSubsystemID()
        {
            return CommandsExceptionWrapper.CallMethodWithExceptionMsgWrapper<uint>(this, nameof(Wifi_GetSubsystemID));
        }

        public uint GetSubVendorID()
        {
            return CommandsExceptionWrapper.CallMethodWithExceptionMsgWrapper<uint>(this, nameof(Wifi_GetSubVendorID));
        }

        /// <summary>
        /// The ushort result keeps the extern's 16-bit width, and the cast to T must use that same
        /// type.
        /// </summary>
        public ushort GetWifiMacIdType()
        {
            return CommandsExceptionWrapper.CallMethodWithExceptionMsgWrapper<ushort>(this, nameof(Wifi_GetWifiMacIdType));
        }

        public uint GetWifiRfType()
        {
            return CommandsExceptionWrapper.CallMethodWithExceptionMsgWrapper<uint>(this, nameof(Wifi_GetWifiRfType));

        }

        /// <summary>
        /// A false result is returned as it is; only an error message from the native side makes
        /// this method throw.
        /// </summary>
        public bool IsConnected()
        {
            return CommandsExceptionWrapper.CallMethodWithExceptionMsgWrapper<bool>(this, nameof(Wifi_IsConnected));
        }
        public void SetCrfTrafficGeneratorStartData(XvtCrfTrafficGeneratorStart xvtCrfTrafficGeneratorStart)
        {
            CommandsExceptionWrapper.CallMethodWithExceptionMsgWrapper(this, nameof(Wifi_SetCrfTrafficGeneratorStartData), new List<Object>() { xvtCrfTrafficGeneratorStart });
        }

        public void StopCrfTrafficGenerator()
        {
            CommandsExceptionWrapper.CallMethodWithExceptionMsgWrapper(this, nameof(Wifi_StopCrfTrafficGenerator));
        }
        /// <summary>
        /// The request struct is passed by value, and the response struct comes back boxed and is
        /// then unboxed to XvtCmdMarginTestConfigResponseV1.
        /// </summary>
        public XvtCmdMarginTestConfigResponseV1 StepMarginTestConfig(XvtCmdMarginTestConfigRequestV1 marginTestConfigRequest)
        {
            return CommandsExceptionWrapper.CallMethodWithExceptionMsgWrapper<XvtCmdMarginTestConfigResponseV1>(this, nameof(Wifi_StepMarginTestConfig), new List<Object>() { marginTestConfigRequest });
        }

        /// <summary>
        /// Reads the statistics with no arguments, so only the error callback goes to the native
        /// call.
        /// </summary>
        public XvtCmdRspMarginStepStatsApiV1 GetStepMarginStatistics()
        {
            return CommandsExceptionWrapper.CallMethodWithExceptionMsgWrapper<XvtCmdRspMarginStepStatsApiV1>(this, nameof(Wifi_GetStepMarginStatistics));
        }

        /// <summary>
        /// Passes the stored delegates rather than new ones, so repeated registration hands the
        /// native library the same reachable instances.
        /// </summary>
        private void SetNativeLogCallBack()
        {
            Wifi_SetLogDataCallback(_appLog, _fwLog);
        }
    }
}
