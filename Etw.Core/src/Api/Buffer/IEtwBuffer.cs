using System;
using System.Collections.Generic;

namespace Etw.Core.Api.Buffer
{
    /// <summary>
    /// Provides API for buffer interface.
    /// </summary>
    public interface IEtwBuffer
    {
        /// <summary>
        /// Data in bytes.
        /// </summary>
        byte[] Data { get; }

        /// <summary>
        /// Unique identifier.
        /// </summary>
        int Id { get; }

        /// <summary>
        /// Date time of buffer.
        /// </summary>
        DateTime SysDateTime { get; }

        /// <summary>
        /// Version.
        /// </summary>
        int Version { get; }

        /// <summary>
        /// Info.
        /// </summary>
        IDictionary<string, object> Payloads { get; }
    }
}
