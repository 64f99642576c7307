/*
 * Supplies a native logger as a raw pointer-sized value.
 */
using System;

namespace Wtf.Net.Imp.Native.Logger.Provider
{
    internal interface INativeLoggerProvider
    {
        nint GetNativeLogger();
    }
}
