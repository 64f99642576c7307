/*
 * Marshaled structs that report whether a native call passed, carrying either result data or error
 * text.
 */
using System.Runtime.InteropServices;

namespace Wtf.Net.Imp.Native.Defs
{
    internal struct NativeCallBackData
    {
        [MarshalAs(UnmanagedType.Bool)] internal bool Passed;

        [MarshalAs(UnmanagedType.LPStr)] internal string CallBackDataOrError;
    }

    internal struct NativeCallBackDataIntPtr
    {
        [MarshalAs(UnmanagedType.Bool)] internal bool Passed;

        /// <summary>
        /// Holds the text as a raw pointer instead of a marshaled ANSI string.
        /// </summary>
        internal nint CallBackDataOrError; 
    }
}
