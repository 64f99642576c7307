using System;

namespace Etw.Core.Api.DataCollector.Generic.Configuration
{
    /// <summary>
    /// Provides information needed to configure session.
    /// </summary>
    public class SessionConfiguration
    {
        /// <summary>
        /// Factor from megabytes to kilobytes, not a byte count.
        /// </summary>
        private static readonly int KiloBytesPerMegaByte = 1024;
        private static readonly int BufferQuantumDefault = 4;
        /// <summary>
        /// Default session memory is 256 MB, which is 64 buffers of the default flush size.
        /// </summary>
        private static readonly int BufferSizeMB = 64 * BufferQuantumDefault;

        /// <summary>
        /// The name of the session.
        /// </summary>
        public string SessionName { get; set; } =  Guid.NewGuid().ToString();

        /// <summary>
        /// Buffer size used internally for data flush operations.
        /// default value is 4mb
        /// </summary>
        public double FlushBufferMB { get; set; } = BufferQuantumDefault;

        /// <summary>
        /// Internal session total memory size.
        /// </summary>
        public int SessionBufferMB { get; set; } = BufferSizeMB;

        /// <summary>
        /// Conditional to dump flush buffer with specific size.
        /// </summary>
        public int CircularBufferMB { get; set; }

        /// <summary>
        /// Buffer flush time of the session.
        /// Default value is 50 milliseconds.
        /// </summary>
        public TimeSpan BufferFlushTime { get; set; } = TimeSpan.FromMilliseconds(50);

        /// <summary>
        /// Converts the MB setting to KB and truncates, so the default 4 MB gives 4096 and 0.5 MB
        /// gives 512.
        /// </summary>
        internal int FlushBufferKB => (int)(this.FlushBufferMB * KiloBytesPerMegaByte);
    }
}
