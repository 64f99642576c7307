/*
 * Exposes native NVM commands as instance methods, each routed through CommandsExceptionWrapper so
 * that a native error message becomes a DeviceCommandFailedException.
 */
using System;
using System.Runtime.InteropServices;

namespace XvtCommandsDotNetWrapper.NvmCommands
{
    public class NvmCommands
    {
        private const string DLL_NAME = "XvtCommandsWrapper";

        [DllImport(DLL_NAME)]
        public static extern void Nvm_SetNvmCommands(int HwType, CommandExceptionMsgDelegate func);

        [DllImport(DLL_NAME)]
        public static extern void Nvm_Init(int HwType, bool isBTConnected, bool isWiFiConnected, string xmlRepository, CommandExceptionMsgDelegate func);
        
        [DllImport(DLL_NAME)]
        public static extern void Nvm_LoadNvmComponent(int HwType, CommandExceptionMsgDelegate func);
        
        [DllImport(DLL_NAME, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Nvm_GetMacAddressWFPM(CommandExceptionMsgDelegate func);

        /// <summary>
        /// The externs are static, so passing this only lets the wrapper find them by name; the
        /// string literals must match the extern names exactly.
        /// </summary>
        public void SetNvmCommands(int hwType)
        {
            CommandsExceptionWrapper.CallMethodWithExceptionMsgWrapper(this, "Nvm_SetNvmCommands", new System.Collections.Generic.List<Object>() { hwType });
        }
        /// <summary>
        /// Arguments must follow the extern's parameter order, since the wrapper passes them by
        /// position and adds the callback after them.
        /// </summary>
        public void Init(int hwType, bool isBluetoothConnected, bool isWIFIConnected, string xmlRepository)
        {
            CommandsExceptionWrapper.CallMethodWithExceptionMsgWrapper(this, "Nvm_Init", new System.Collections.Generic.List<Object>() { hwType, isBluetoothConnected, isWIFIConnected, xmlRepository });
        }
        public void LoadNvmComponent(int hwType)
        {
            CommandsExceptionWrapper.CallMethodWithExceptionMsgWrapper(this, "Nvm_LoadNvmComponent", new System.Collections.Generic.List<Object>() { hwType });
        }
        /// <summary>
        /// The native call returns a pointer to zero-terminated text, which the wrapper reads as
        /// 4-byte characters.
        /// </summary>
        public string GetMacAddressWFPM()
        {
            return CommandsExceptionWrapper.CallMethodWithExceptionMsgWrapper<string>(this, "Nvm_GetMacAddressWFPM");
        }

    }
}
