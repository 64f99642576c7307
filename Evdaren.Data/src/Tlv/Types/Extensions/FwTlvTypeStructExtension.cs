/*
 * Turns parsed TLV structs into string-keyed dictionaries of display values. Only debug structs
 * are converted. Every dictionary has the type, data version and domain, and each known struct
 * class adds its own fields. Numbers are shown as hex with a "0x" prefix. ResetDomainToDefault
 * clears a debug struct's domain to 0.
 */
using System.Collections.Generic;
using System.Linq;
using Types.Extensions.Arrays;
using Evdaren.Data.Tlv.Types;
using Evdaren.Data.Tlv.Types.Enum;

namespace Evdaren.Data.Tlv.Types.Extensions
{
	public static class FwTlvTypeStructExtension
	{
		public static Dictionary<string, object> ToDictionary(this IFwTlvTypeStruct fwTlvTypeStruct)
		{
			if (fwTlvTypeStruct is IFwTlvTypeDebugStruct debugStruct)
			{
				return debugStruct.ToDictionary();
			}
			// Any struct that is not a debug struct gives null, which ToFlatList uses to drop it.
			return null;
		}

		private static Dictionary<string, object> ToDictionary(this IFwTlvTypeDebugStruct fwTlvTypeStruct)
		{
			// Plain X gives the shortest hex form, so 26 becomes "0x1A". X8 pads to eight digits,
			// as in "0x0000001A".
			var dic = new Dictionary<string, object>
			{
				{ "type", $"0x{fwTlvTypeStruct.TlvType:X}" },
				{ "tlvDataVersion", $"0x{fwTlvTypeStruct.DbgHeader.TlvDataVersion:X}" },
				{ "domain", $"0x{fwTlvTypeStruct.DbgHeader.Domain:X}" }
			};

			switch (fwTlvTypeStruct)
			{
				case FwTlvTypeDbgBufferAllocation bufferAllocation:
					dic.Add("allocationId", $"0x{bufferAllocation.AllocationId:X8}");
					dic.Add("bufferLocation", $"0x{bufferAllocation.BufferLocation:X8}");
					dic.Add("requestedBufferSize", $"0x{bufferAllocation.RequestedBufferSize:X8}");
					dic.Add("maxNumOfFragments", $"0x{bufferAllocation.MaxNumOfFragments:X8}");
					dic.Add("minBufferSize", $"0x{bufferAllocation.MinBufferSize:X8}");
					break;
				case FwTlvTypeDbgConfigSet configSet:
					dic.Add("timePoint", $"0x{configSet.TimePoint:X8}");
					dic.Add("configSetType", $"0x{configSet.ConfigSetType:X8}");
					dic.Add("addressOffset", $"0x{configSet.AddressOffset:X8}");

					// The list is stored in the dictionary first and filled afterwards. Because
					// the dictionary holds a reference, the values added later still appear under
					// "addrValue".
					var lst = new List<string>();
					dic.Add("addrValue", lst);
					foreach (var address in configSet.Addresses)
					{
						lst.Add($"0x{address:X8}");
					}
					break;
				case FwTlvTypeDbgHcmd hcmd:
					dic.Add("timePoint", $"0x{hcmd.TimePoint:X8}");
					dic.Add("periodMsec", $"0x{hcmd.PeriodMsec:X8}");
					dic.Add("id", $"0x{hcmd.Id:X}");
					dic.Add("group", $"0x{hcmd.Group:X}");
					dic.Add("seqNum", $"0x{hcmd.SeqNum:X8}");
					// The command data is wrapped in single quotes as it stands, with no hex
					// formatting.
					dic.Add("data", "'" + hcmd.CmdData + "'");
					break;
				case FwTlvTypeDbgInfo dbgInfo:
					dic.Add("imageType", $"0x{dbgInfo.ImageType:X8}");
					// The config name is stored unformatted and may be null.
					dic.Add("debugConfigName", dbgInfo.DebugConfigName);
					break;
				case FwTlvTypeDbgTrigger trigger:
					dic.Add("timePoint", $"0x{trigger.TimePoint:X8}");
					dic.Add("triggerReason", $"0x{trigger.TriggerReason:X8}");
					dic.Add("triggerPolicyMask", $"0x{trigger.TriggerPolicyMask:X8}");
					dic.Add("dumpDelayUsec", $"0x{trigger.DumpDelayUsec:X8}");
					dic.Add("occurrencesLimit", $"0x{trigger.OccurrencesLimit:X8}");
					dic.Add("stopDumpLimit", $"0x{trigger.StopDumpLimit:X8}");
					dic.Add("ignoreConsecUsec", $"0x{trigger.IgnoreConsecUsec:X8}");
					dic.Add("resetFwMask", $"0x{trigger.ResetFwMask:X8}");
					dic.Add("multiDutTrigger", $"0x{trigger.MultiDutTrigger:X8}");
					dic.Add("regionsListMask0", $"0x{trigger.RegionsListMask0:X8}");
					dic.Add("regionsListMask1", $"0x{trigger.RegionsListMask1:X8}");
					// Missing or empty trigger data becomes an empty string, with no quotes.
					// Otherwise the flat hex text is wrapped in single quotes.
					dic.Add("data", trigger.Data == null || !trigger.Data.Any() ? string.Empty : "'" + trigger.Data.ToHexStringFlat() + "'");
					break;
				case FwTlvTypeDbgRegion region:
					dic.Add("regionId", $"0x{region.RegionId:X8}");
					// The region type is cast to int so that its numeric value is printed.
					dic.Add("regionType", $"0x{(int)region.RegionType:X8}");
					dic.Add("regionName", region.RegionName);

					var param = region.RegionConfParams;
					// Only the first non-null parameter group is written, checked in this order:
					// device address, special device address, FIFOs, error table, internal buffer,
					// DRAM allocation id, then output bit mask. If all are null, only the region
					// id, type and name appear.
					if (param.DeviceAddr != null)
					{
						dic.Add("sizeInBytes", $"0x{param.DeviceAddr.SizeInBytes:X8}");
						dic.Add("addressOffset", $"0x{param.DeviceAddr.AddressOffset:X8}");

						// This reuses the lst variable declared in the config-set case, because
						// all switch sections share one scope.
						lst = new List<string>();
						dic.Add("address", lst);
						foreach (var addr in param.DeviceAddr.Addresses)
						{
							lst.Add($"0x{addr:X8}");
						}
					}
					else if (param.SpecialDeviceAddr != null)
					{
						dic.Add("specialAddrType", $"0x{(int)param.SpecialDeviceAddr.SpecialAddrType:X4}");
						dic.Add("specialStructVersion", $"0x{param.SpecialDeviceAddr.SpecialStructVersion:X4}");
						dic.Add("baseAddress", $"0x{param.SpecialDeviceAddr.BaseAddress:X8}");
						dic.Add("sizeInBytes", $"0x{param.SpecialDeviceAddr.SizeInBytes:X8}");
						dic.Add("addressOffset", $"0x{param.SpecialDeviceAddr.AddressOffset:X8}");
					}
					else if (param.Fifos != null)
					{
						// These two lookups require FifoIds to hold at least two entries.
						dic.Add("fifoIds[0]", $"0x{param.Fifos.FifoIds[0]:X8}");
						dic.Add("fifoIds[1]", $"0x{param.Fifos.FifoIds[1]:X8}");
						dic.Add("skipFifoDataExtraction", $"0x{param.Fifos.SkipFifoDataExtraction:X8}");
						dic.Add("addressOffset", $"0x{param.Fifos.AddressOffset:X8}");

						lst = new List<string>();
						dic.Add("address", lst);
						foreach (var addr in param.Fifos.Addresses)
						{
							lst.Add($"0x{addr:X8}");
						}
					}
					else if (param.ErrorTable != null)
					{
						dic.Add("structVersion", $"0x{param.ErrorTable.StructVersion:X8}");
						dic.Add("baseAddress", $"0x{param.ErrorTable.BaseAddress:X8}");
						dic.Add("sizeInBytes", $"0x{param.ErrorTable.SizeInBytes:X8}");
						dic.Add("addressOffset", $"0x{param.ErrorTable.AddressOffset:X8}");
					}
					else if (param.InternalBuffer != null)
					{
						dic.Add("allocationId", $"0x{param.InternalBuffer.AllocationId:X8}");
						dic.Add("baseAddress", $"0x{param.InternalBuffer.BaseAddress:X8}");
						dic.Add("sizeInBytes", $"0x{param.InternalBuffer.SizeInBytes:X8}");
					}
					else if (param.DramAllocationId != null)
					{
						// This branch runs only when the nullable id has a value, so it prints the
						// number in X8 form.
						dic.Add("dramAllocationId", $"0x{param.DramAllocationId:X8}");
					}
					else if (param.TlvOutputBitMask != null)
					{
						dic.Add("tlvOutputBitMask", $"0x{param.TlvOutputBitMask:X8}");
					}
					// Debug struct classes not listed in this switch keep only the three common
					// keys.
					break;
			}

			return dic;
		}

		public static void ResetDomainToDefault(this IFwTlvTypeDebugStruct debugStruct)
		{
			// A null struct or a null debug header leaves everything unchanged.
			if (debugStruct?.DbgHeader != null)
			{
				debugStruct.DbgHeader.Domain = 0;
			}
		}
	}
}
