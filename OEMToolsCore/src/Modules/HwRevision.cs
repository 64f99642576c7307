/*
 * Turns the raw MAC and RF id numbers held in its properties into MacType and RfType values
 * through two static lookup tables. When a number has no entry, it throws an exception listing the
 * accepted ids. The step, dash and flavor properties are only stored and play no part in the
 * lookups.
 */
using OEMToolsCore.Enums;
using OEMToolsCore.Exceptions;

namespace OEMToolsCore.Modules;

public struct HwRevision
{
    /// <summary>
    /// Static and shared by every instance; readonly fixes only the reference, so entries added
    /// through this public dictionary change every lookup.
    /// </summary>
    public static readonly IDictionary<ushort, MacType> MacIdAndType = new Dictionary<ushort, MacType>
    {
        [0x30] = MacType.Pulsar,
        [0x31] = MacType.Pulsar,
        [0x32] = MacType.Thunder,
        [0x33] = MacType.Quasar,
        [0x34] = MacType.Quasar,
        [0x41] = MacType.Quasar,
        [0x35] = MacType.Quasar,
        [0x36] = MacType.QnJ,
        [0x37] = MacType.Solar,
        [0x43] = MacType.SolarF,
        [0x42] = MacType.Typhoon,
        [0x34] = MacType.Sunny,
        [0x44] = MacType.Magnetar,
        [0x46] = MacType.Blazar,
        [0x47] = MacType.Gale
    };

    private static readonly IDictionary<uint, RfType> RfIdAndType = new Dictionary<uint, RfType>
    {
        [0x105] = RfType.Jefferson,
        [0x108] = RfType.Jefferson1x1,
        [0x109] = RfType.HarrisonCDB,
        [0x10A] = RfType.Harrison,
        [0x10C] = RfType.Harrison1x1,
        [0x10A] = RfType.Cyclone,
        [0x10D] = RfType.Typhoon,
        [0x10D] = RfType.Garfield,
        [0x110] = RfType.Monroe,
        [0x111] = RfType.Medison,
        [0x112] = RfType.Fillmore
    };

    public ushort MacIdType { get; set; }

    public uint MacIdStep { get; set; }

    public uint RfIdType { get; set; }

    public uint RfIdStep { get; set; }

    public uint RfIdDash { get; set; }

    public uint RfIdFlavor { get; set; }

    /// <summary>
    /// This is looked up on each read, not cached: MacIdType 0x30 gives Pulsar, while 0x99 throws
    /// with "Invalid MAC Id: 153" because ids print in decimal.
    /// </summary>
    public MacType MacType
    {
        get
        {
            if (!MacIdAndType.ContainsKey(MacIdType))
            {
                throw new InvalidMacIdException(MacIdType, MacIdAndType.Keys);
            }

            return MacIdAndType[MacIdType];
        }
    }

    public RfType RfType
    {
        get
        {
            if (!RfIdAndType.ContainsKey(RfIdType))
            {
                throw new InvalidRfTypeException(RfIdType, RfIdAndType.Keys);
            }

            return RfIdAndType[RfIdType];
        }
    }
}
