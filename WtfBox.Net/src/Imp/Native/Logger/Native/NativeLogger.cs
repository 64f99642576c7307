using System;
using Wtf.Net.Adapter;
using WtfPlugin.Net.Api.Service.Logger;

namespace Wtf.Net.Imp.Native.Logger.Native
{
    /// <summary>
    /// The runtime's log, handed to the loader and to every service as its ILogger.
    /// </summary>
    internal class NativeLogger : INativeLogger, ILogger
    {
        private readonly IntPtr m_WtfNativeHandle;

        internal NativeLogger(IntPtr wtfNativeHandle) => m_WtfNativeHandle = wtfNativeHandle;

        public void Debug(string message) => WtfNativeAdapter.Log(m_WtfNativeHandle, "DEBUG", message);

        public void Info(string message) => WtfNativeAdapter.Log(m_WtfNativeHandle, "INFO", message);

        public void Error(string message) => WtfNativeAdapter.Log(m_WtfNativeHandle, "ERROR", message);

        /// <summary>
        /// The depth argument is accepted to satisfy the interface and then dropped, so every call
        /// logs at the same depth under a fixed level tag.
        /// </summary>
        void ILogger.Debug(string message, int callStackDepth) => Debug(message);

        void ILogger.Info(string message, int callStackDepth) => Info(message);

        void ILogger.Error(string message, int callStackDepth) => Error(message);

        /// <summary>
        /// The full ToString text is logged, so the stack trace and inner exceptions reach the log
        /// as well as the message.
        /// </summary>
        void ILogger.Error(Exception exception) => Error(exception.ToString());
    }
}
