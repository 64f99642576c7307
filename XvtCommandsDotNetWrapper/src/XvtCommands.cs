/*
 * Declares the cdecl string callback that each Bt_ import takes last.
 */
namespace XvtCommandsDotNetWrapper
{
	[System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
	public delegate void CommandExceptionMsgDelegate(string message);
}
