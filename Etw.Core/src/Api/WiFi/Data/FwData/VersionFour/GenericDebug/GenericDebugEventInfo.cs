using Etw.Core.Api.Buffer;
using Etw.Core.Api.WiFi.Data.FwData.General;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;
using Logger.Core;
using System;
using System.Linq;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionFour.GenericDebug
{
    /// <summary>
    /// Event 100. Info1 and Info2 sit at fixed offsets 20 and 24, not relative to LastIndex.
    /// </summary>
    [EventType(100, 4)]
    public class GenericDebugEventInfo : GenericInfo
    {
        public GenericDebugEventInfo(IEtwBuffer buffer) : this(buffer.Data)
        {
            SystemDateTime = buffer.SysDateTime;
        }
        public GenericDebugEventInfo(byte[] arr) : base(arr)
        {
            // An array shorter than 28 bytes, such as a trigger or record buffer wrapped by the
            // facade, skips the fixed-offset reads and leaves Info1 and Info2 at zero.
            if (arr.Length >= 28)
            {
                Info1 = BitConverter.ToInt32(arr, 20);
                Info2 = BitConverter.ToInt32(arr, 24); 
            }
        }

        /// <summary>
        /// Builds a payload-free event that carries only a timestamp.
        /// </summary>
        internal GenericDebugEventInfo(DateTime systemTime) : base(Enumerable.Empty<byte>().ToArray())
        {
            SystemDateTime = systemTime;
        }

        public DateTime SystemDateTime { get; internal set; }
        internal int Info1 { get; }
        internal int Info2 { get; }

    }

    /// <summary>
    /// Type -1, with the third attribute argument false. It wraps a buffer exactly like the base
    /// class.
    /// </summary>
    [EventType(-1, 4, false)]
    public class GenericDebugEventInfoFacade : GenericDebugEventInfo
    {
        public GenericDebugEventInfoFacade(IEtwBuffer buffer):base(buffer)
        {
        }
    }
}
