/*
 * Starts WTF from a config file path and returns a pointer-sized value, stops it again, and may
 * expose a logger.
 */
using System;
using WtfPlugin.Net.Api.Service.Logger;

namespace Wtf.Net.Imp.Native.Wtf
{
    internal interface IWtfNativeProxy : IDisposable
    {
        nint StartWtf(string wtfConfigFilePath);
        void StopWtf();

        ILogger? Logger { get; }
    }
}
