/*
 * Bus traffic settings: disabled, or packets or bitstream per direction.
 */
namespace CituInfra.Enums;
public enum BusConfig
{
    Disabled,
    Packets_MacToCrf,
    Packets_CrfToMac,
    Packets_BothDirections,
    Bitstream_MacToCrf,
    Bitstream_CrfToMac,
    Bitstream_BothDirections
}
