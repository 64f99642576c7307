/*
 * File name of the native adapter library, declared const so attributes can use it.
 */
namespace Wtf.Net.Imp.Native.Defs
{
    internal static class NativeInfoDefs
    {
        internal const string WtfNativeAdapterDllPath = @"wtf.net.adapter.dll";
    }
}
