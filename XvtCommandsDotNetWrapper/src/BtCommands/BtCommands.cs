/*
 * Exposes Bt device commands from the native XvtCommandsWrapper library in two layers. The first
 * is static P/Invoke imports, each taking a CommandExceptionMsgDelegate as its last parameter. The
 * second is instance methods that never call those imports directly. Each instance method instead
 * passes itself, the import's name via nameof, and the import's other arguments to
 * CommandsExceptionWrapper.CallMethodWithExceptionMsgWrapper, using the generic form when a result
 * comes back. The class keeps no fields beyond the library name constant, so on the managed side
 * each call stands alone.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using XvtCommandsDotNetWrapper.WifiCommands;

namespace XvtCommandsDotNetWrapper.BtCommands
{
    public class BtCommands
    {
        /// <summary>
        /// DllImport resolves this bare name with the platform's usual library prefix and
        /// extension, and every import in the class binds through it.
        /// </summary>
        private const string DLL_NAME = "XvtCommandsWrapper";

        #region dll declarations
        //---------------------------------------------
        [DllImport(DLL_NAME)]
        public static extern void Bt_DetectHWType([MarshalAs(UnmanagedType.LPStr)] string address, CommandExceptionMsgDelegate func);

        /// <summary>
        /// LPStr makes the address cross as a null-terminated ANSI string; hwType is a plain int,
        /// the same type Bt_GetHWType returns.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern void Bt_Connect([MarshalAs(UnmanagedType.LPStr)] string address, int hwType, CommandExceptionMsgDelegate func);
        
        [DllImport(DLL_NAME)]
        public static extern void Bt_Disconnect(CommandExceptionMsgDelegate func);
        //---------------------------------------------
        [DllImport(DLL_NAME)]
        public static extern bool Bt_IsConnected(CommandExceptionMsgDelegate func);
        //---------------------------------------------
        [DllImport(DLL_NAME)]
        public static extern int Bt_GetHWType(CommandExceptionMsgDelegate func);
        //---------------------------------------------
        [DllImport(DLL_NAME)]
        public static extern IntPtr Bt_GetFwVersion(CommandExceptionMsgDelegate func);
        //---------------------------------------------
        [DllImport(DLL_NAME)]
        public static extern IntPtr Bt_GetUscVersion(CommandExceptionMsgDelegate func);
        //---------------------------------------------
        [DllImport(DLL_NAME)]
        public static extern IntPtr Bt_GetFwPatchNumber(CommandExceptionMsgDelegate func);
        //---------------------------------------------
        [DllImport(DLL_NAME)]
        public static extern IntPtr Bt_GetBDAddress(CommandExceptionMsgDelegate func);
        //---------------------------------------------
        [DllImport(DLL_NAME)]
        public static extern void Bt_EnableBTPowerOn(CommandExceptionMsgDelegate func);
        //---------------------------------------------
        [DllImport(DLL_NAME)]
        public static extern void Bt_DisableActivePark(CommandExceptionMsgDelegate func);
        #endregion

        #region CPP wrapping methods
        public void DetectHWType(string mDutAddress)
        {
            // The list holds each import argument except the trailing callback, in the import's
            // parameter order.
            CommandsExceptionWrapper.CallMethodWithExceptionMsgWrapper(this, nameof(Bt_DetectHWType), new List<object> { mDutAddress });
        }

        public void Connect(string mDutAddress, int hwType)
        {
            // Address comes before hwType, matching Bt_Connect's order; swapping them would no
            // longer line up with the import's parameters.
            CommandsExceptionWrapper.CallMethodWithExceptionMsgWrapper(this, nameof(Bt_Connect), new List<object> { mDutAddress, hwType });
        }

        public void Disconnect()
        {
            // An import whose only parameter is the callback gets a null list, not an empty one,
            // here and in every wrapper below.
            CommandsExceptionWrapper.CallMethodWithExceptionMsgWrapper(this, nameof(Bt_Disconnect), null);
        }

        public bool IsConnected()
        {
            // By default the bool return is marshaled as a 4-byte Win32 BOOL, so any nonzero
            // native value reads as true.
            return CommandsExceptionWrapper.CallMethodWithExceptionMsgWrapper<bool>(this, nameof(Bt_IsConnected), null);
        }

        public string GetFwVersion()
        {
            // Bt_GetFwVersion returns an IntPtr while this asks for a string, so turning the
            // native pointer into text happens in the generic helper; the next three getters work
            // the same way.
            return CommandsExceptionWrapper.CallMethodWithExceptionMsgWrapper<string>(this, nameof(Bt_GetFwVersion), null);
        }

        public string GetUscVersion()
        {
            return CommandsExceptionWrapper.CallMethodWithExceptionMsgWrapper<string>(this, nameof(Bt_GetUscVersion), null);
        }

        public string GetFwPatchNumber()
        {
            return CommandsExceptionWrapper.CallMethodWithExceptionMsgWrapper<string>(this, nameof(Bt_GetFwPatchNumber), null);
        }

        public string GetBDAddress()
        {
            return CommandsExceptionWrapper.CallMethodWithExceptionMsgWrapper<string>(this, nameof(Bt_GetBDAddress), null);
        }

        public int GetHWType()
        {
            // Yields the same int code that Connect takes as hwType.
            return CommandsExceptionWrapper.CallMethodWithExceptionMsgWrapper<int>(this, nameof(Bt_GetHWType), null);
        }

        public void DisableActivePark()
        {
            CommandsExceptionWrapper.CallMethodWithExceptionMsgWrapper(this, nameof(Bt_DisableActivePark), null);
        }

        public void EnableBTPowerOn()
        {
            CommandsExceptionWrapper.CallMethodWithExceptionMsgWrapper(this, nameof(Bt_EnableBTPowerOn), null);
        }
        #endregion
    }
}
