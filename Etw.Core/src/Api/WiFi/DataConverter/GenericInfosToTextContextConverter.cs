using System;
using System.Collections.Generic;
using System.Linq;
using Etw.Core.Api.Extensions.Data.FwData.VersionSix;
using Etw.Core.Api.WiFi.Data.FwData.General;
using Etw.Core.Api.WiFi.Data.FwData.General.GenericInfoExtensions;
using Etw.Core.Api.WiFi.Data.FwData.VersionFive.DeviceMemory;
using Etw.Core.Api.WiFi.Data.FwData.VersionSix.DeviceMemory;
using Etw.Core.Api.WiFi.Data.FwData.VersionSix.Region;
using Etw.Core.Api.WiFi.Data.FwData.VersionSix.Software;
using Evdaren.Data.Defs;
using Evdaren.Data.Fifo;
using Evdaren.Data.Fifo.Container;
using Evdaren.Data.Formatter.Context;
using Evdaren.Data.Formatter.File.Dump.Data;
using Evdaren.Data.ImageParser.PostProcessor;
using Evdaren.Data.Memory;
using Evdaren.Data.Region;

namespace Etw.Core.Api.WiFi.DataConverter
{
	/// <summary>
	/// A converter which responsible for converting collection of generic infos which were extracted
	/// from a given etw buffers into text format of yoyo dump
	/// </summary>
	public class GenericInfosToTextContextConverter : IGenericInfosToTextContextConverter
	{
		/// <summary>
		/// the instance of the <see cref="GenericInfosToTextContextConverter"/>
		/// </summary>
		private static readonly IGenericInfosToTextContextConverter GenericInfosToTextContextConverterInstance;
		
		/// <summary>
		/// The legacy umac rx fifo bit pos.
		/// </summary>
		private static readonly int LegacyUmacRxFiFoBitPos;
		
		/// <summary>
		/// The legacy umac fifo bit.
		/// </summary>
		private static readonly uint LegacyUmacRxFiFoBit;

		/// <summary>
		/// Static constructor.
		/// </summary>
		static GenericInfosToTextContextConverter()
		{
			LegacyUmacRxFiFoBitPos = 5;
			// Bit 5, so the mask is 0x20.
			LegacyUmacRxFiFoBit = (uint)(1 << LegacyUmacRxFiFoBitPos);
			GenericInfosToTextContextConverterInstance = new GenericInfosToTextContextConverter();
		}

		/// <summary>
		/// A method which responsible for creating a new <see cref="IGenericInfosToTextContextConverter"/> instance
		/// </summary>
		/// <returns>A <see cref="IGenericInfosToTextContextConverter"/> instance</returns>
		public static IGenericInfosToTextContextConverter CreateNew()
		{
			return GenericInfosToTextContextConverterInstance;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GenericInfosToTextContextConverter"/> class.
		/// </summary>
		internal GenericInfosToTextContextConverter()
		{
		}

		/// <inheritdoc />
		public IEnumerable<YoyoFileFormatterContext> ConvertGenericInfoToTextContext(string baseDirectory, IEnumerable<GenericInfo> items)
		{
			var memoryData = new List<MemoryDataEntry>();

			// sort regions
			var regions = items.CastAs<RegionEntry>().OrderBy(region => region.RegionHeader.YoyoHeader.RegionType).ToList();

			// extract shared memory
			var sMemConfigurationInfo = items.CastAs<SharedMemVersionSixConfigurationInfo>().FirstOrDefault();

			using (IFiFoFromSpecialRegionContainer fiFoFromSpecialRegionContainer = FiFoFromSpecialRegionContainer.CreateNew())
			{
				// build and collect dump data
				var regionsWithData = regions.ToFwRegionDatasMap();

				// extract shared memory if possible
				var regionWithDbgData = regionsWithData.FirstOrDefault(r =>
					r.Key.RegionHeader.YoyoHeader.RegionType == (int) FwYoyoRegionTypes.DbgRegionsType &&
					(FwYoyoDbgRegionSubTypes) r.Key.RegionHeader.YoyoHeader.RegionSubType ==
					FwYoyoDbgRegionSubTypes.DbgDataRegionsSubType).Key;
				// The shared memory base and size come from the debug data region; without it the
				// container keeps whatever defaults it has.
				if (regionWithDbgData != null)
				{
					var memoryRegion = regionsWithData[regionWithDbgData] as IFwMemoryRegionData;
					var memory = memoryRegion?.MemoryData.FirstOrDefault();

					if (memory != null) fiFoFromSpecialRegionContainer.SetSharedMemAddress((int)memory.Address, (int)regionWithDbgData.RegionHeader.RegionDataSize);
				}

				var yoyoData = regionsWithData.Select(dataPair =>
				{
					// Memory regions are only collected when a shared memory configuration exists,
					// so memoryData stays empty otherwise and no fifo rescue happens.
					if (sMemConfigurationInfo != null && dataPair.Value is IFwMemoryRegionData memoryRegion)
					{
						fiFoFromSpecialRegionContainer.AddFifoMemoryData(memoryRegion);

						// gather the memory data for regex checks
						memoryData.AddRange(memoryRegion.MemoryData);
					}
					else if (dataPair.Value is IFwTxFifoConfigRegion txFifoConfigRegion)
					{
						// Set up data for later regex extraction
						fiFoFromSpecialRegionContainer.AddFwTxFifoConfigRegionData(dataPair.Key.RegionHeader.YoyoHeader, txFifoConfigRegion);
					}
					else if (dataPair.Value is IFwRxFifoConfigRegion rxFifoConfigRegion)
					{
						fiFoFromSpecialRegionContainer.AddFwRxFifoConfigRegionData(dataPair.Key.RegionHeader.YoyoHeader, rxFifoConfigRegion);
					}

					return new YoyoDumpData<IFwRegionData>
					{
						RegionHeader = dataPair.Key.RegionHeader.YoyoHeader,
						Data = dataPair.Value
					};
				}).ToList();

				var deviceMemoryInfo = items.CastAs<YoyoDumpDeviceSwInfo>().FirstOrDefault();
				if (deviceMemoryInfo != null)
				{
					yoyoData.Add(new YoyoDumpData<IFwRegionData>
					{
						RegionHeader = deviceMemoryInfo.RegionHeader,
						Data = deviceMemoryInfo.SwInfoData
					});
				}

				// post them to maybe fix the erros from yoyo lib
				EvdarenPostParserProcessor.GetEvdarenPostParserProcessor(fiFoFromSpecialRegionContainer).PostProcessEvdarenData(ref yoyoData);

				// build dump strings
				var txFifoRegionData = fiFoFromSpecialRegionContainer.GetTxFifoRegionData();
				var rxFifoRegionData = fiFoFromSpecialRegionContainer.GetRxFifoRegionData();

				// Rebuild fifo contents from shared memory unless both tx and rx fifo data were
				// already recovered.
				if (!(txFifoRegionData.Any() && rxFifoRegionData.Any()))
				{
					// maybe rescuing the fifo data has less failures
					// extract memory data in byte array
					var memoryDataBytes = memoryData
						.Where(mem =>
							sMemConfigurationInfo != null && sMemConfigurationInfo.SharedMemAdd >= Convert.ToInt32(mem.Address) &&
							!(sMemConfigurationInfo.SharedMemAdd + sMemConfigurationInfo.SharedMemSize >
							  Convert.ToInt32(mem.Address) + mem.Data.Count() * 4))
						.SelectMany(mem => mem.Data)
						.SelectMany(BitConverter.GetBytes);

					// Each memory word is expanded to four bytes, so offsets below are byte
					// offsets from the shared memory base.
					if (memoryDataBytes.Any())
					{
						foreach (var yoyoDumpData in yoyoData)
						{
							if (yoyoDumpData.Data is IFwFifoRegionData fifoRegion)
							{
								if (fifoRegion is IFwRxFifoRegionData rxFifoRegion)
								{
									UpdateFwRxFifoData(rxFifoRegion, sMemConfigurationInfo, memoryDataBytes);
								}
								else if (fifoRegion is IFwTxFifoRegionData txFifoRegion)
								{
									UpdateFwTxFifoData(txFifoRegion, sMemConfigurationInfo, memoryDataBytes);
								}
							}
						}
					}
				}

				// build context
				return yoyoData.Select(data => new YoyoFileFormatterContext { DirectoryPath = baseDirectory, DumpData = data });
			}
		}

		/// <summary>
		/// A method which responsible for updating an given rx fifo region with data source.
		/// </summary>
		/// <param name="rxFifoRegion">The rx fifo region.</param>
		/// <param name="sharedMemConfigurationInfo">The shared configuration mem.</param>
		/// <param name="fifoData">The fifo data as memory data collection.</param>
		private void UpdateFwRxFifoData(IFwRxFifoRegionData rxFifoRegion, SharedMemVersionSixConfigurationInfo sharedMemConfigurationInfo, IEnumerable<byte> fifoData)
		{
			var fifoEntry = rxFifoRegion.FiFoDataEntries.FirstOrDefault();
			if (fifoEntry == null)
			{
				return;
			}

			// check if legacy bit is set -> still to be used from dev and ths fw team
			if ((fifoEntry.FifoIndex & LegacyUmacRxFiFoBit) == LegacyUmacRxFiFoBit)
			{
				// Legacy indices are remapped to the UMAC form: clear bit 5, add one, set the UMAC
				// bit. For example 0x21 becomes 2 with the UMAC bit set.
				fifoEntry.FifoIndex = ((fifoEntry.FifoIndex & ~LegacyUmacRxFiFoBit) + 1) | FifoDefs.UmacRxFiFoBit;
			}

			// encapsulated for correct execution points, since cs does not support goto c++ style
			int rxDataOffset = 0, rxDataSize = 0;

			// is umac
			void HandleUmacRxFifo()
			{
				// get the fifo id
				switch (fifoEntry.FifoIndex & ~FifoDefs.UmacRxFiFoBit)
				{
					// UMAC fifo 1 reads the RxFiFo2 address and size fields.
					case 1:
						{
							rxDataOffset = sharedMemConfigurationInfo.RxFiFo2Address - sharedMemConfigurationInfo.SharedMemAdd;
							rxDataSize = sharedMemConfigurationInfo.RxFiFo2Size;
							break;
						}

					case 2:
						{
							// version 2 is optional
							if (sharedMemConfigurationInfo.RxFiFo2ControlAddress == 0)
							{
								// A zero control address means this fifo is absent; FifoData is
								// left unchanged.
								return;
							}

							rxDataOffset = sharedMemConfigurationInfo.RxFiFo2ControlAddress - sharedMemConfigurationInfo.SharedMemAdd;
							rxDataSize = sharedMemConfigurationInfo.RxFiFo2ControlSize;
							break;
						}
				}

				// get data fitting to the fifo entry
				fifoEntry.FifoData = fifoData.Skip(rxDataOffset).Take(rxDataSize);
			}

			// is lmac
			void HandleLmacRxFifo()
			{
				// max fifo id reached
				if (fifoEntry.FifoIndex > sharedMemConfigurationInfo.LmacSharedMem.Length)
				{
					return;
				}

				// special handling of the last fifo entry
				var fifoConfIndex = (fifoEntry.FifoIndex != sharedMemConfigurationInfo.LmacSharedMem.Length) ? fifoEntry.FifoIndex++ : fifoEntry.FifoIndex - 1;
				
				// get configurations
				var lmacConfig = sharedMemConfigurationInfo.LmacSharedMem[fifoConfIndex];
				rxDataOffset = lmacConfig.RxFiFo1Address - sharedMemConfigurationInfo.SharedMemAdd;

				// get data fitting to the fifo entry
				fifoEntry.FifoData = fifoData.Skip(rxDataOffset).Take(lmacConfig.RxFiFo1Size);
			}

			// check if umac or lmac fifo
			if ((fifoEntry.FifoIndex & FifoDefs.UmacRxFiFoBit) == FifoDefs.UmacRxFiFoBit) // is umac
			{
				HandleUmacRxFifo();
			}
			else // is lmac
			{
				HandleLmacRxFifo();
			}
		}

		/// <summary>
		/// A method which responsible for updating an given tx fifo region with data source.
		/// </summary>
		/// <param name="txFifoRegion">The tx fifo region.</param>
		/// <param name="sharedMemConfigurationInfo">The shared configuration mem.</param>
		/// <param name="fifoData">The fifo data as memory data collection.</param>
		private void UpdateFwTxFifoData(IFwTxFifoRegionData txFifoRegion, SharedMemVersionSixConfigurationInfo sharedMemConfigurationInfo, IEnumerable<byte> fifoData)
		{
			// Tx fifo ids run consecutively across LMAC configs; this holds the first id of the
			// current config.
			var lastFifoIndex = 0;

			// build tx fifo pool by passing mem data and the defined lmac config
			foreach (var lmacConfig in sharedMemConfigurationInfo.LmacSharedMem)
			{
				var txDataOffset = lmacConfig.TxFiFoAddress - sharedMemConfigurationInfo.SharedMemAdd;
				// A zero offset means the tx fifo address equals the shared memory base, and that
				// config is skipped without advancing lastFifoIndex.
				if (txDataOffset == 0)
				{
					continue;
				}

				for (var fifoNum = 0; fifoNum < lmacConfig.NumOfTxFifo; ++fifoNum)
				{
					// The array entries serve as each fifo's byte size; a zero entry is skipped
					// and does not advance the offset.
					if (lmacConfig.TxFifosAddrArray[fifoNum] == 0)
					{
						continue;
					}

					// check if an fifo data collection exists with given id
					var dataEntry = txFifoRegion.FiFoDataEntries.FirstOrDefault(entry => entry.FifoIndex == (fifoNum + lastFifoIndex));
					if (dataEntry != null)
					{
						// Materialized so the slice does not depend on the lazy byte sequence
						// later.
						dataEntry.FifoData =
							fifoData.Skip(txDataOffset).Take(lmacConfig.TxFifosAddrArray[fifoNum]).ToArray();
					}

					// next fifo
					txDataOffset += lmacConfig.TxFifosAddrArray[fifoNum];
				}

				// increment
				lastFifoIndex += lmacConfig.NumOfTxFifo;
			}
		}
	}
}
