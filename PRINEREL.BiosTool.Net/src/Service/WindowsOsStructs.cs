/*
 * Managed layouts of the Windows LUID, LUID_AND_ATTRIBUTES and TOKEN_PRIVILEGES structures, kept
 * sequential so their fields marshal in declaration order.
 */
using System.Runtime.InteropServices;

namespace PRINEREL.BiosTool.Net.Service
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct LUID
    {
       /// <summary>
       /// The auto-property backing fields are what get laid out, LowPart first and then HighPart.
       /// </summary>
       internal uint LowPart { get; set; }
       internal int HighPart { get; set; }
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct LUID_AND_ATTRIBUTES
    {
        /// <summary>
        /// Attributes bit that enables the privilege in AdjustTokenPrivileges.
        /// </summary>
        internal const uint SE_PRIVILEGE_ENABLED = 0x00000002;

        internal LUID LUID;
        internal uint Attributes { get; set; }
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct TOKEN_PRIVILEGES 
    {
        internal uint PrivilegeCount { get; set; }

        /// <summary>
        /// ByValArray with SizeConst 1 marshals exactly one LUID_AND_ATTRIBUTES inline, directly
        /// after PrivilegeCount.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
        internal LUID_AND_ATTRIBUTES[] privileges;

        public LUID_AND_ATTRIBUTES[] Privileges { get => privileges; set => privileges = value; }
    }
}
