namespace WiFi.Core.Imp.Service.HostCommand.Data
{
    using System;

    /// <summary>
    /// The numbers are set explicitly so the enum can be compared with raw status values; do not
    /// reorder or renumber them.
    /// </summary>
    internal enum ResponseStatus
    {
        RespStatusFree = 0,
        RespStatusFull = 1,
        RespStatusPending = 2
    }

    /// <summary>
    /// Host command defines
    /// </summary>
    internal static class HostCommandDataDefs
    {
        /// <summary>
        /// Defines host command huge buffer size 2560 bytes
        /// </summary>
        internal const Int32 HostCommandMaxBufferSize = 2560;

        /// <summary>
        /// Windows Command OID
        /// </summary>
        internal const UInt32 HostCommandOid = 0xFF400007;

        /// <summary>
        /// Windows Host Response OID
        /// </summary>
        internal const UInt32 HostCommandResponseOid = 0xFF400008;
    }

}
