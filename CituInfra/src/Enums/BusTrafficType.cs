/*
 * Whether bus traffic is sent as packets or as a bitstream.
 */
namespace CituInfra.Enums;

public enum BusTrafficType
{
	Packets,
	BitStream

}
