using System;
using System.Collections.Generic;

namespace Etw.Core.Api.Buffer
{
    /// <summary>
    /// Etw implementation to represent single buffer.
    /// </summary>
    public class EtwBuffer : IEtwBuffer
    {
        /// <summary>
        /// Buffer data.
        /// </summary>
        public byte[] Data { get; set; }

        /// <summary>
        /// Unique identifier.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Date time of buffer.
        /// </summary>
        public DateTime SysDateTime { get; set; }

        /// <summary>
        /// Version of the buffer.
        /// </summary>
        public int Version { get; set; }

        /// <summary>
        /// Collection of info.
        /// </summary>
        public IDictionary<string, object> Payloads { get; set; }
    }
}
