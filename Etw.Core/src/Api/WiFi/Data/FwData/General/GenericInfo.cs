/*
 * Base for firmware event payloads. The constructor decodes a 20-byte header (four Int32 values,
 * then two Int16 values) and sets LastIndex to 20. Derived constructors continue reading from
 * LastIndex, and GetString also advances it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Etw.Core.Api.WiFi.Data.FwData.General
{
    public class GenericInfo
    {
        protected byte[] ArrBytes;
        protected int LastIndex;

        protected GenericInfo(byte[] arr)
        {
            ArrBytes = arr;
            // An empty array skips decoding, so every header field stays zero and LastIndex stays
            // 0; a non-empty array shorter than 20 bytes makes BitConverter throw.
            if (arr.Any())
            {
                Core = BitConverter.ToInt32(arr, 0);
                Source = BitConverter.ToInt32(arr, 4);
                EventReason = BitConverter.ToInt32(arr, 8);
                UniqueId = BitConverter.ToInt32(arr, 12);
                Parts = BitConverter.ToInt16(arr, 16);
                Part = BitConverter.ToInt16(arr, 18);
                LastIndex = 20;
            }
        }

        protected string GetString(IEnumerable<byte> arr)
        {
            // Takes bytes from LastIndex up to the first zero byte and moves LastIndex past them
            // but not past the zero, so an immediate second call returns an empty string; for
            // example, bytes 'A','B',0 at index 20 give "AB" and leave LastIndex at 22.
            return Encoding.Default.GetString(arr.Skip(LastIndex).TakeWhile(b =>
            {
                var res = BitConverter.ToString(new[] {b}) != "00";
                if (res)
                {
                    LastIndex += 1;
                }
                return res;
            }).ToArray());
        }

        public int Core { get; internal set; }

        public int Source { get; internal set; }

        public virtual int EventReason { get; internal set; }

        public int UniqueId { get; }

        public short Parts { get; }

        public short Part { get; }

        public override string ToString()
        {
            return $"Core {Core} , Source {Source}, EventReason {EventReason}, UniqueId {UniqueId}, Parts {Parts}, Part {Part}";
        }
    }
}
