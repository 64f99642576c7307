using System;
using Wtf.Net.Adapter;
using Wtf.Net.Imp.ErrorHandle;
using Wtf.Net.Imp.Native.Logger.Native;
using WtfPlugin.Net.Api.Service.Logger;

namespace Wtf.Net.Imp.Native.Wtf
{
    /// <summary>
    /// Starts and stops the native runtime (actor system, broker, discovery, HTTP gateway), which
    /// reads the configuration file itself.
    /// </summary>
    internal class WtfNativeProxy : IWtfNativeProxy
    {
        private IntPtr m_WtfNativeHandle;

        public ILogger? Logger { get; private set; }

        public nint StartWtf(string wtfConfigFilePath)
        {
            m_WtfNativeHandle = WtfNativeAdapter.StartWtf(wtfConfigFilePath);
            // The logger is created only after the handle passes this check, so Logger stays null
            // when the start throws.
            ErrorHandleImp.ThrowIfInvalidHandle<InvalidOperationException>(m_WtfNativeHandle,
                $"Wtf could not be started with {wtfConfigFilePath}.");
            Logger = new NativeLogger(m_WtfNativeHandle);
            return m_WtfNativeHandle;
        }

        public void StopWtf()
        {
            // A second stop, or a stop before any start, does nothing, so Dispose may follow an
            // explicit StopWtf.
            if (m_WtfNativeHandle == IntPtr.Zero) return;
            WtfNativeAdapter.StopWtf(m_WtfNativeHandle);
            m_WtfNativeHandle = IntPtr.Zero;
        }

        public void Dispose() => StopWtf();
    }
}
