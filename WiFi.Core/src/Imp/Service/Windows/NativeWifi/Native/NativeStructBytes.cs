namespace WiFi.Core.Imp.Service.Windows.NativeWifi.Native
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Reads the packed command headers from their raw driver bytes (Types.Extensions' GetBytes writes them).
    /// </summary>
    internal static class NativeStructBytes
    {
        /// <summary>
        /// offset counts bytes from the start of the array, and at least SizeOf&lt;T&gt; bytes must
        /// follow it.
        /// </summary>
        internal static T FromBytes<T>(byte[] bytes, int offset = 0) where T : struct
        {
            if (bytes == null || bytes.Length - offset < Marshal.SizeOf<T>())
            {
                throw new ArgumentException($"{typeof(T).Name} needs {Marshal.SizeOf<T>()} bytes.");
            }
            // Pinning stops the garbage collector from moving the array while its address is read.
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                return Marshal.PtrToStructure<T>(handle.AddrOfPinnedObject() + offset);
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
