namespace WiFi.Core.Imp.Service.Info.Data
{
    using System;

    /// <summary>
    /// Device Info Defines
    /// </summary>
    internal static class DeviceInfoDefs
    {
        ///<summary>
        ///HwType is obtained from DevId.HwType.
        ///DevId HwType starts at zero and has a gap of 0x10 for each type
        ///Eg: 0x0, 0x10, 0x20, 0x30.....
        ///since HwType occupies the higher nibble, the mask needs to be 0xFFF0 and position of 4
        ///mask 0xFFF0, and the end of the mask is << position 4
        /// </summary>
        internal const Int32 HwTypeMask = 0xFFF0;

        /// <summary>
        /// Device Family position bits
        /// </summary>
        internal const Int32 HwTypePos = 4;

        ///<summary>
        ///HwStep is obtained from DevId.HwStep.
        ///HwStep starts at zero and one for each step
        ///Eg: 0x0, 0x1, 0x2, 0x3.....
        ///the mask needs to be 0xF
        /// </summary>
        internal const Int32 HwStepMask = 0xF;   // Take the last nibble 

        /// <summary>
        /// PhyType bitmask
        /// </summary>
        internal const Int32 PhyTypeMask = 0xFFF000;

        /// <summary>
        /// Phy type register position
        /// </summary>
        internal const Int32 PhyTypePos = 12;

        /// <summary>
        /// Phy Step mask bits
        /// </summary>
        internal const Int32 PhyStepMask = 0xF00;

        /// <summary>
        /// Phy Step position bits
        /// </summary>
        internal const Int32 PhyStepPos = 8;

        // OID 
        /// <summary>
        /// Device Info OID Command
        /// </summary>
        internal const UInt32 DevInfoOidId = 0xFF40003D;
    }
}
