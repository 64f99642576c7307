namespace WiFi.Core.Imp.Service.Memory.Data
{
    using System;

    /// <summary>
    /// Lmac processor id values in use
    /// </summary>
    internal static class LmacUmacDefines
    {
        /// <summary>
        /// lmac 1 processor id val
        /// </summary>
        internal const UInt16 LmacOneId = 0x0;

        /// <summary>
        /// Lmac 2 processor id val
        /// </summary>
        internal const UInt16 LmacTwoId = 0x1;

        /// <summary>
        /// UmacId is Int32 while the Lmac ids are UInt16. It also shares the value zero with
        /// LmacOneId, so the two ids cannot be told apart by value alone.
        /// </summary>
        internal const Int32 UmacId = 0x0;
    }
}
