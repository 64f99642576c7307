namespace WiFi.Core.Imp.Service.Register.Data
{
    /// <summary>
    /// Register access status We need ensure the sizes since autolayout can change depending on platform
    /// </summary>
    internal enum RegisterAccessStatus : uint
    {
        /// <summary>
        /// Backed by uint so the status always takes four bytes; keep the explicit values stable.
        /// </summary>
        Success = 0x0,
        Failure = 0x1,
        AddressOutOfBoundsFailure = 0x2,
        LengthFailure = 0x3
    }
}
