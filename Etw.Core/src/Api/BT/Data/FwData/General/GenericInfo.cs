/*
 * Base for parsed firmware events: it reads Core, Source and EventReason from the first 12 bytes
 * and keeps a byte cursor that subclasses advance while reading further fields.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Etw.Core.Api.BT.Data.FwData.General
{
    public class GenericInfo
    {
        protected byte[] ArrBytes;

        protected int LastIndex;

        // Default implementation
        protected GenericInfo(byte[] arr)
        {
            this.ArrBytes = arr;

            // For arrays of 10 bytes or fewer nothing is read, so the three properties and the
            // cursor stay 0.
            if (arr.Any() && arr.Count() > 10)
            {
                Core = System.BitConverter.ToInt32(arr, 0);
                Source = System.BitConverter.ToInt32(arr, 4);
                EventReason = System.BitConverter.ToInt32(arr, 8);

                this.LastIndex = 12;
            }
        }

        // wrapper
        protected string GetString(IEnumerable<byte> arr)
        {
            // Takes bytes from the cursor up to the first zero byte, advancing the cursor once per
            // byte taken; the cursor ends on the terminator, which callers step over themselves.
            return Encoding.Default.GetString(arr.Skip(this.LastIndex).TakeWhile(b =>
            {
                var result = System.BitConverter.ToString(new[]
                {
                    b
                }) != "00";

                if (result)
                {
                    this.LastIndex++;
                }

                return result;
            }).ToArray());
        }

        public int Core { get; internal set; }

        public int Source { get; internal set; }

        public virtual int EventReason { get; internal set; }

        public override string ToString()
        {
            return $"Core {this.Core} , Source {this.Source}, EventReason {this.EventReason}";
        }
    }
}
