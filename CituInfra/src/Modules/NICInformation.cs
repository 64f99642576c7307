/*
 * Holds a NIC's hardware, MAC and RF types and its available bus types, all set once by the
 * primary constructor and read-only from outside.
 */
using CituInfra.Enums;
using OEMToolsCore.Enums;

namespace CituInfra.Modules;

public struct NICInformation(HwType hwType, MacType macType, RfType rfType, IEnumerable<BusType> availableBusTypes)
{
    public HwType HwType { get; private set; } = hwType;
    public MacType MacType { get; private set; } = macType;
    public RfType RfType { get; private set; } = rfType;
    public IEnumerable<BusType> AvailableBusTypes { get; private set; } = availableBusTypes;
}
