/*
 * Defines the generic debug event, built from an ETW buffer (header plus its timestamp), from raw
 * bytes (header plus two integers) or from a timestamp alone. A facade subclass only reuses the
 * buffer constructor under a different event id.
 */
using System;
using System.Linq;
using Etw.Core.Api.BT.Data.FwData.General;
using Etw.Core.Api.BT.Data.FwData.General.Attributes;
using Etw.Core.Api.Buffer;

namespace Etw.Core.Api.BT.Data.FwData.BTVersionOne.GenericDebug
{
    [EventType(-1, 4)]
    public class GenericDebugEventInfoFacade : GenericDebugEventInfo
    {
        public GenericDebugEventInfoFacade(IEtwBuffer buffer) : base(buffer)
        {
        }
    }

    [EventType(100, 4)]
    public class GenericDebugEventInfo : GenericInfo
    {
        public GenericDebugEventInfo(IEtwBuffer buffer) : base(buffer.Data)
        {
            this.SystemDateTime = buffer.SysDateTime;
        }

        /// <summary>
        /// An empty array skips parsing and leaves Info1 and Info2 at 0. Otherwise the array must
        /// hold at least 28 bytes, since Info2 is read at byte 24.
        /// </summary>
        public GenericDebugEventInfo(byte[] arr) : base(arr)
        {
            if (!arr.Any())
            {
                return;
            }

            this.Info1 = BitConverter.ToInt32(arr, 20);
            this.Info2 = BitConverter.ToInt32(arr, 24);
        }

        internal GenericDebugEventInfo(DateTime systemTime) : base(Enumerable.Empty<byte>().ToArray())
        {
            this.SystemDateTime = systemTime;
        }

        /// <summary>
        /// Gets or sets date time of event from the system
        /// </summary>
        public DateTime SystemDateTime { get; internal set; }

        /// <summary>
        /// Gets Info1 
        /// </summary>
        internal int Info1 { get; }

        /// <summary>
        /// Gets Info2 
        /// </summary>
        internal int Info2 { get; }
    }
}
