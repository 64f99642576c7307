/*
 * Holds two version strings, each marshaled as an inline 64-character ANSI buffer, so the native
 * block is 128 bytes with no pointers.
 */
using System.Runtime.InteropServices;
using XvtCommandsDotNetWrapper.BtCommands;
using XvtCommandsDotNetWrapper.WifiCommands.Enums;
using XvtCommandsDotNetWrapper.WifiCommands;


#pragma warning disable CS1591 //suppress these warnings

namespace XvtCommandsDotNetWrapper.NvmCommands
{
	public struct ComponentVersion
	{
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
		public string version;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
		public string ipcs_version;
	}
}
