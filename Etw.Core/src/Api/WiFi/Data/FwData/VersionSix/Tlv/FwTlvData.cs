using System;
using System.Collections.Generic;
using System.Linq;
using Etw.Core.Api.WiFi.Data.FwData.General;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionSix.Tlv
{
    /// <summary>
    /// Version 6 TLV record, event 20: the firmware TLV bytes of one source. It has no common header:
    /// TlvSource (UInt32), Size (UInt32), then Size bytes of TLV data, the same layout
    /// FwTlvDataExtensions.MergeTlvDataSameSource builds. EventReason is taken from the record's
    /// region headers.
    /// </summary>
    [EventType(20, 6)]
    public class FwTlvData : GenericInfo
    {
        internal FwTlvData(byte[] arr) : base(Enumerable.Empty<byte>().ToArray())
        {
            TlvSource = BitConverter.ToUInt32(arr, LastIndex);
            LastIndex += sizeof(uint);
            Size = BitConverter.ToUInt32(arr, LastIndex);
            LastIndex += sizeof(uint);
            Data = arr.Skip(LastIndex).Take((int)Size).ToArray();
        }

        public uint TlvSource { get; }

        public uint Size { get; }

        public IEnumerable<byte> Data { get; }

        public override string ToString()
        {
            return $"{base.ToString()}, TlvSource {TlvSource}, Size {Size}";
        }
    }
}
