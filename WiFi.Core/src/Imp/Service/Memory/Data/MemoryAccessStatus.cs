namespace WiFi.Core.Imp.Service.Memory.Data
{
    using System;

    /// <summary>
    /// Register access status We need ensure the sizes since autolayout can change depending on platform
    /// </summary>
    internal enum MemoryAccessStatus : uint
    {
        /// <summary>
        /// Backed by uint so the status always takes four bytes, whatever the platform's default
        /// layout.
        /// </summary>
        Success = 0x0,
        Failure = 0x1,
        LockedMemoryFailure = 0x2,
        HiddenMemoryFailure = 0x3,
        MemoryLengthFailure = 0x4,
    }
}
