/*
 * Wraps Windows firmware-variable and token-privilege APIs through P/Invoke. ReadVariable copies a
 * named UEFI variable into a managed byte array by way of an unmanaged buffer.
 * EnableDisablePrivilege switches one named privilege on or off in the current process token.
 * Windows reads firmware variables only for a process holding the system-environment privilege,
 * which EnableDisablePrivilege can enable; ReadVariable does not call it.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace PRINEREL.BiosTool.Net.Service
{
    class UefiBiosInterface : IUefiBiosInterface
    {
        //--  https://learn.microsoft.com/en-us/windows/win32/api/winbase/nf-winbase-getfirmwareenvironmentvariablea
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern int GetFirmwareEnvironmentVariableA(string lpName, string lpGuid, IntPtr pValue, int nSize);

        //--  https://learn.microsoft.com/en-us/windows/win32/api/processthreadsapi/nf-processthreadsapi-openprocesstoken
        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool OpenProcessToken(IntPtr ProcessHandle, TokenAccessLevels DesiredAccess, out IntPtr TokenHandle);

        //--  https://learn.microsoft.com/en-us/windows/win32/api/securitybaseapi/nf-securitybaseapi-adjusttokenprivileges
        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool AdjustTokenPrivileges(IntPtr TokenHandle, [MarshalAs(UnmanagedType.Bool)] bool DisableAllPrivileges, ref TOKEN_PRIVILEGES NewState, uint BufferLengthInBytes, IntPtr PreviousState, IntPtr ReturnLengthInBytes);

        //--  https://learn.microsoft.com/en-us/windows/win32/api/winbase/nf-winbase-lookupprivilegevaluea
        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool LookupPrivilegeValue(string lpSystemName, string lpName, out LUID lpLuid);

        /// <summary>
        /// Fills an unmanaged buffer of varSize bytes through the ANSI firmware API, which returns
        /// the number of bytes written. Only that many bytes are copied, so the result can be
        /// shorter than varSize. An empty name is the only input rejected before the call.
        /// </summary>
        public byte[] ReadVariable(string variableName, Guid guid, uint varSize)
        {

            if (variableName == string.Empty)
            {
                throw new Exception($"Error: Table name or guid are invalid");
            }

            // The API expects the GUID as a braced string, which format B produces.
            var guidString = guid.ToString("B");
            var variablePtr = Marshal.AllocHGlobal((int)varSize);

            var returnValue = GetFirmwareEnvironmentVariableA(variableName, guidString, variablePtr, (int)varSize);
            // Zero means failure. The Win32 error is captured before the buffer is freed and is
            // put into the message.
            if (returnValue == 0)
            {
                int lastError = Marshal.GetLastWin32Error();
                Marshal.FreeHGlobal(variablePtr);
                throw new Exception($"Error: Couldn't read table {variableName} GUID: {guid} size: {varSize}, error: {lastError}");

            }

            // The array is sized to the bytes actually returned, not to varSize.
            var varData = new byte[returnValue];
            Marshal.Copy(variablePtr, varData, 0, varData.Length);
            Marshal.FreeHGlobal(variablePtr);
            return varData;
        }

        /// <summary>
        /// Enable - READ: 
        /// https://learn.microsoft.com/en-us/previous-versions/windows/desktop/legacy/bb530716(v=vs.85)
        /// https://learn.microsoft.com/en-us/windows/win32/api/winbase/nf-winbase-lookupprivilegevaluea
        /// https://learn.microsoft.com/en-us/windows/win32/api/securitybaseapi/nf-securitybaseapi-adjusttokenprivileges       
        /// </summary>
        internal static void EnableDisablePrivilege(string PrivilegeName, bool EnableDisable)
        {
            //--  Open a handle to the access token for the calling process.
            IntPtr hToken = IntPtr.Zero;
            // Opens the process token with the rights needed to change and query privileges; on
            // failure the last Win32 error becomes an exception.
            if (!OpenProcessToken(Process.GetCurrentProcess().Handle, TokenAccessLevels.AdjustPrivileges | TokenAccessLevels.Query, out hToken))
            {
                Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
            }
            else
            {
                // One LUID_AND_ATTRIBUTES entry, matching PrivilegeCount 1.
                TOKEN_PRIVILEGES tokenPrivileges = new()
                {
                    PrivilegeCount = 1, // -  There can be several privileges.
                    Privileges = new LUID_AND_ATTRIBUTES[1]
                };

                // A null system name looks the privilege up on the local machine, writing its LUID
                // straight into the single entry.
                if (!LookupPrivilegeValue(null, PrivilegeName, out tokenPrivileges.Privileges[0].LUID))
                {
                    Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
                }
                else
                {
                    //--  Enable/disable the privilege(s)
                    tokenPrivileges.Privileges[0].Attributes = (uint)(EnableDisable ? LUID_AND_ATTRIBUTES.SE_PRIVILEGE_ENABLED : 0);
                    // Passing false for DisableAllPrivileges applies only the given entry, whose
                    // attribute is SE_PRIVILEGE_ENABLED or 0 to disable. No previous state is
                    // requested, so the buffer length is 0.
                    if (!AdjustTokenPrivileges(hToken, false, ref tokenPrivileges, 0, IntPtr.Zero, IntPtr.Zero))
                    {
                        Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
                    }
                }
            }
        }
    }
}
