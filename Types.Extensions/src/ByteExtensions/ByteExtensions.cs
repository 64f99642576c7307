using System.Runtime.InteropServices;

namespace Types.Extensions.ByteExtensions
{
    public static class ByteExtensions
    {
        public static string ToHexString(this byte singleByte) => $"0x{singleByte:X2}";

        public static byte[] GetBytes<T>(this T inStruct) where T : struct
        {
            // Marshal.SizeOf gives the unmanaged layout size, which can differ from the managed
            // size.
            var size = Marshal.SizeOf(inStruct);
            var resBytes = new byte[size];
            var ptr = Marshal.AllocHGlobal(size);
            // Passing false to fDeleteOld leaves the prior contents of the freshly allocated block
            // alone, as it holds no structure yet.
            Marshal.StructureToPtr(inStruct, ptr, false);
            Marshal.Copy(ptr, resBytes, 0, size);
            Marshal.FreeHGlobal(ptr);
            return resBytes;
        }
    }
}
