namespace WiFi.Core.Imp.Service.Data.Command
{
    /// <summary>
    /// Lmac Identifiers
    /// </summary>
    internal enum LmacId : ushort
    {
        /// <summary>
        /// These values match LmacUmacDefines.LmacOneId and LmacTwoId, and both are 16-bit, so
        /// change them together.
        /// </summary>
        LmacOne = 0x0,
        LmacTwo = 0x1
    }
}
