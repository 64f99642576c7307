using System;

namespace Evdaren.Data.Pci.Data.Ver2
{
    /// <summary>
    /// Yoyo Data interface for Pci IOSF Data Header - Version 2
    /// </summary>
    public interface IPciIOsfDataHeaderVer2
    {
        /// <summary>
        /// Socket registers base address
        /// </summary>
        uint SocketRegistersBaseAddress { get; }

        /// <summary>
        /// Capabilities Pointer
        /// </summary>
        byte CapabilitiesPtr { get; }

        /// <summary>
        /// Reserved
        /// </summary>
        byte Reserved { get; }

        /// <summary>
        /// Secondary Status
        /// </summary>
        ushort SecondaryStatus { get; }

        /// <summary>
        /// Primary Bus
        /// </summary>
        byte PrimaryBus { get; }

        /// <summary>
        /// Secondary Bus
        /// </summary>
        byte SecondaryBus { get; }

        /// <summary>
        /// Subordinate Bus
        /// </summary>
        byte SubordinateBus { get; }

        /// <summary>
        /// Secondary Latency
        /// </summary>
        byte SecondaryLatency { get; }

        /// <summary>
        /// IO and Memory ranges
        /// </summary>
        IPciIOsfRangeData[] Range { get; }

        /// <summary>
        /// Interrupt Line
        /// </summary>
        byte InterruptLine { get; }

        /// <summary>
        /// Interrupt Pin
        /// </summary>
        byte InterruptPin { get; }

        /// <summary>
        /// Bridge Control
        /// </summary>
        ushort BridgeControl { get; }
    }
}
