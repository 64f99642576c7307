namespace WiFi.Core.Imp.Service.Windows.NativeWifi.Native
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Copies the packed command headers to and from their raw driver bytes.
    /// </summary>
    internal static class NativeStructBytes
    {
        internal static byte[] ToBytes<T>(T value) where T : struct
        {
            var bytes = new byte[Marshal.SizeOf<T>()];
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                Marshal.StructureToPtr(value, handle.AddrOfPinnedObject(), false);
            }
            finally
            {
                handle.Free();
            }
            return bytes;
        }

        internal static T FromBytes<T>(byte[] bytes, int offset = 0) where T : struct
        {
            if (bytes == null || bytes.Length - offset < Marshal.SizeOf<T>())
            {
                throw new ArgumentException($"{typeof(T).Name} needs {Marshal.SizeOf<T>()} bytes.");
            }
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
