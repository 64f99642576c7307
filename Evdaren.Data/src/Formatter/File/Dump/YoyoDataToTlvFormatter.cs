/*
 * Accumulates firmware dump regions and serializes them into one byte stream made of a magic
 * number, a total-length field and a sequence of TLV sections. Multi-entry kinds go into lists
 * that skip entries already present, while single-slot kinds hold only the most recent value
 * passed in. GetAllTlvData builds every section from the current state, sums their sizes to fill
 * the length field, and appends them in a fixed order. Nothing is cleared after a build, so
 * repeated builds, or builds for different magic numbers, reuse the same accumulated data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Evdaren.Data.Dbg;
using Evdaren.Data.DbgBuffer;
using Evdaren.Data.Defs;
using Evdaren.Data.ErrorTable;
using Evdaren.Data.Fifo;
using Evdaren.Data.Formatter.File.Dump.Data;
using Evdaren.Data.Map;
using Evdaren.Data.Memory;
using Evdaren.Data.Notification;
using Evdaren.Data.Pci;
using Evdaren.Data.Region;
using Evdaren.Data.Region.Extensions;
using Evdaren.Data.Software;

namespace Evdaren.Data.Formatter.File.Dump
{
	internal class YoyoDataToTlvFormatter : IYoyoDataToTlvFormatter
	{
		#region Members

		/// <summary>
		/// List-backed kinds: each Add appends once per distinct entry, using List.Contains and
		/// therefore the entry type's equality, and the build emits them in insertion order.
		/// </summary>
		private readonly List<YoyoDumpDescriptorData<IEnumerable<MemoryDataEntry>>> m_MemoryDescriptorDataEntries;
		private readonly List<YoyoDumpData<IFwMemoryRegionData>> m_MemoryDataEntries; 

		private readonly List<YoyoDumpData<IFwMapRegionData>> m_MapDataEntries;

		private readonly List<YoyoDumpData<IDbgmFwRegionData>> m_DbgmDataEntries;

		private readonly List<YoyoDumpData<IFwErrorTableRegionData>> m_ErrorTableEntries;
		private readonly List<YoyoDumpData<IFwErrorTableRegionData>> m_ErrorTableEntriesAsSpecialDeviceMemory;

		private readonly List<YoyoDumpData<IFwFifoRegionData>> m_FifoDataEntries;

		private readonly List<YoyoDumpData<IFwTxFifoConfigRegion>> m_TxFifoConfigDataEntries;

		/// <summary>
		/// Single-slot kinds: a later Add replaces the earlier value, and these fields stay null
		/// until set.
		/// </summary>
		private YoyoDumpData<IYoyoDumpSwInfo> m_SwInfoYoyoDumpData;

		private YoyoDumpData<IFwNotificationRegionData> m_FwNotificationData;

		private YoyoDumpData<IPciIOsfRegionData> m_PciIOsfData;

		private YoyoDumpData<IDebugBufferFwRegionData> m_DebugBufferData;

		private YoyoDumpData<IFwRxFifoConfigRegion> m_RxFifoConfigData;


		#endregion

		#region Constructor

		internal YoyoDataToTlvFormatter()
		{
			m_MemoryDescriptorDataEntries = new List<YoyoDumpDescriptorData<IEnumerable<MemoryDataEntry>>>();
			m_MemoryDataEntries = new List<YoyoDumpData<IFwMemoryRegionData>>();
			m_MapDataEntries = new List<YoyoDumpData<IFwMapRegionData>>();
			m_DbgmDataEntries = new List<YoyoDumpData<IDbgmFwRegionData>>();
			m_ErrorTableEntries = new List<YoyoDumpData<IFwErrorTableRegionData>>();
			m_ErrorTableEntriesAsSpecialDeviceMemory = new List<YoyoDumpData<IFwErrorTableRegionData>>();
			m_FifoDataEntries = new List<YoyoDumpData<IFwFifoRegionData>>();
			m_TxFifoConfigDataEntries = new List<YoyoDumpData<IFwTxFifoConfigRegion>>();
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// The three public builders share all accumulated data and differ only in the magic number
		/// written as the first four bytes.
		/// </summary>
		public IEnumerable<byte> GetAllWiFiTlvData()
		{
			return GetAllTlvData(YoyoDefs.WifiYoyoMagicNumber);
		}

		public IEnumerable<byte> GetAllBtTlvData()
		{
			return GetAllTlvData(YoyoDefs.BtYoyoMagicNumber);
		}

		public IEnumerable<byte> GetAllMfuartTlvData()
		{
			return GetAllTlvData(YoyoDefs.MfuartYoyoMagicNumber);
		}

		#region Data for TLV

		public void AddSwInfoData(YoyoDumpDescriptorData<IYoyoDumpSwInfo> swInfoDataEntry)
		{
			// Entries missing the header descriptor or data are ignored, leaving any earlier
			// software info in place.
			if (swInfoDataEntry?.HeaderDescriptor == null ||
				swInfoDataEntry.Data == null)
			{
				return;
			}

			// The descriptor is wrapped in a region header with a fixed id, a fixed type and a
			// single range, so it can be serialized like the other regions; a valid call replaces
			// any earlier value.
			m_SwInfoYoyoDumpData = new YoyoDumpData<IYoyoDumpSwInfo>
			{

				RegionHeader = new YoyoRegionHeader
				{
					HeaderDescriptor = swInfoDataEntry.HeaderDescriptor,
					RegionId = -1,
					RegionType = int.MinValue,
					NumberOfRanges = 1
				},
				Data = swInfoDataEntry.Data
			};
		}

		public void AddMemoryDataFromDumpDescriptor(YoyoDumpDescriptorData<IEnumerable<MemoryDataEntry>> memoryDataEntry)
		{
			if (memoryDataEntry?.HeaderDescriptor == null ||
				memoryDataEntry.Data == null)
			{
				return;
			}

			if (!m_MemoryDescriptorDataEntries.Contains(memoryDataEntry))
			{
				m_MemoryDescriptorDataEntries.Add(memoryDataEntry);
			}
		}

		public void AddMemoryDataFromDumpData(YoyoDumpData<IFwMemoryRegionData> memoryDataEntry)
		{
			if (memoryDataEntry?.RegionHeader == null ||
				memoryDataEntry.Data == null)
			{
				return;
			}

			if (!m_MemoryDataEntries.Contains(memoryDataEntry))
			{
				m_MemoryDataEntries.Add(memoryDataEntry);
			}
		}

		public void AddMapData(YoyoDumpData<IFwMapRegionData> mapDumpData)
		{
			if (mapDumpData?.RegionHeader == null ||
				 mapDumpData.Data == null)
			{
				return;
			}

			if (!m_MapDataEntries.Contains(mapDumpData))
			{
				m_MapDataEntries.Add(mapDumpData);
			}
		}

		/// <summary>
		/// No checks here: a null argument clears the slot, and whatever is stored is serialized as
		/// is.
		/// </summary>
		public void AddFwNotificationData(YoyoDumpData<IFwNotificationRegionData> fwNotificationData)
		{
			m_FwNotificationData = fwNotificationData;
		}

		public void AddDebugMonitorData(YoyoDumpData<IDbgmFwRegionData> dbgmData)
		{
			if (dbgmData?.RegionHeader == null ||
				dbgmData.Data == null)
			{
				return;
			}

			if (!m_DbgmDataEntries.Contains(dbgmData))
			{
				m_DbgmDataEntries.Add(dbgmData);
			}
		}

		public void AddErrorTableData(YoyoDumpData<IFwErrorTableRegionData> errorTableData)
		{
			// Only null entries and entries without data are dropped; the region header is not
			// inspected, as it is for the map, memory, debug-monitor and FIFO lists.
			if (errorTableData == null ||
				errorTableData.Data == null)
			{
				return;
			}

			if (!m_ErrorTableEntries.Contains(errorTableData))
			{
				m_ErrorTableEntries.Add(errorTableData);
			}
		}

		/// <summary>
		/// Kept in a separate list from AddErrorTableData, so the same entry can be added through
		/// both and then appears in both sections, each in its own serialized form.
		/// </summary>
		public void AddErrorTableDataAsSpecialDeviceMemory(YoyoDumpData<IFwErrorTableRegionData> errorTableData)
		{
			if (errorTableData == null ||
				errorTableData.Data == null)
			{
				return;
			}

			if (!m_ErrorTableEntriesAsSpecialDeviceMemory.Contains(errorTableData))
			{
				m_ErrorTableEntriesAsSpecialDeviceMemory.Add(errorTableData);
			}
		}

		public void AddDebugBufferConfigDataAsSpecialDeviceMemory(YoyoDumpData<IDebugBufferFwRegionData> debugBufferData)
		{
			m_DebugBufferData = debugBufferData;
		}

		public void AddPciIOsfConfigData(YoyoDumpData<IPciIOsfRegionData> pciIOsfData)
		{
			m_PciIOsfData = pciIOsfData;
		}

		public void AddFifoData(YoyoDumpData<IFwFifoRegionData> fifoData)
		{
			// Only the region header is required; an entry with null data is still kept.
			if (fifoData?.RegionHeader == null)
			{
				return;
			}

			if (!m_FifoDataEntries.Contains(fifoData))
			{
				m_FifoDataEntries.Add(fifoData);
			}
		}

		public void AddFifoConfigData(YoyoDumpData<IFwTxFifoConfigRegion> fifoConfigDumpData)
		{
			if (fifoConfigDumpData?.RegionHeader == null)
			{
				return;
			}

			if (!m_TxFifoConfigDataEntries.Contains(fifoConfigDumpData))
			{
				m_TxFifoConfigDataEntries.Add(fifoConfigDumpData);
			}
		}

		/// <summary>
		/// Rx config is a single slot, whereas Tx config entries accumulate in a list.
		/// </summary>
		public void AddFifoConfigData(YoyoDumpData<IFwRxFifoConfigRegion> fifoConfigDumpData)
		{
			m_RxFifoConfigData = fifoConfigDumpData;
		}

		#endregion

		#endregion

		#region Private Methods

		/// <summary>
		/// Returns the magic number, the length, then the sections. The length counts the four
		/// magic bytes, every section and the four length bytes themselves, so it equals the size
		/// of the whole returned stream; for example, sections totalling 100 bytes give 4 + 100 + 4
		/// = 108.
		/// </summary>
		private List<byte> GetAllTlvData(int  yoyoMagicNumber)
		{
			var tlvData = new List<byte>();
			tlvData.AddRange(BitConverter.GetBytes(yoyoMagicNumber));

			var dataLength = tlvData.Count;
			var swInfoTlvData = GetSwInfoData();
			dataLength += swInfoTlvData.Count();
			var memoryData = GetAllMemoryTlvData();
			dataLength += memoryData.Count();

			var mapData = GetAllMapTlvData();
			dataLength += mapData.Count();

			var fwNotificationData = GetFwNotificationData();
			dataLength += fwNotificationData.Count();

			var dbgmData = GetAllDbgmTlvData();
			dataLength += dbgmData.Count();

			var errorTableData = GetErrorTableTlvData();
			dataLength += errorTableData.Count();
			var errorTableAsSpecialDeviceMemoryData = GetErrorTableAsSpecialDeviceMemoryTlvData();
			dataLength += errorTableAsSpecialDeviceMemoryData.Count();
			var txFifoConfigData = GetTxFifoConfigTlvData();
			dataLength += txFifoConfigData.Count();
			var rxFifoConfigData = GetRxFifoConfigTlvData();
			dataLength += rxFifoConfigData.Count();

			var pciIOsfData = GetPciIOsfTlvData();
			dataLength += pciIOsfData.Count();

			var fifoData = GetFifoTlvData();
			dataLength += fifoData.Count();

			var debugBufferData = GetDebugBufferData();
			dataLength += debugBufferData.Count();

			// Adds the length field's own four bytes, which are written next.
			dataLength += 4;

			// BitConverter writes both integers in the host's byte order. Sections are appended in
			// the same order they were sized; any new section must be both counted above and
			// appended here to keep the length correct.
			tlvData.AddRange(BitConverter.GetBytes(dataLength));
			tlvData.AddRange(swInfoTlvData);
			tlvData.AddRange(memoryData);
			tlvData.AddRange(mapData);
			tlvData.AddRange(fwNotificationData);
			tlvData.AddRange(dbgmData);
			tlvData.AddRange(errorTableData);
			tlvData.AddRange(errorTableAsSpecialDeviceMemoryData);
			tlvData.AddRange(txFifoConfigData);
			tlvData.AddRange(rxFifoConfigData);
			tlvData.AddRange(pciIOsfData);
			tlvData.AddRange(fifoData);
			tlvData.AddRange(debugBufferData);

			return tlvData;
		}

		private IEnumerable<byte> GetDebugBufferData()
		{
			// The debug buffer is the only single slot given an explicit empty result when unset;
			// the other single slots call ToTlvArray on the field even if it is null.
			if (m_DebugBufferData == null)
			{
				return Enumerable.Empty<byte>();
			}

			return m_DebugBufferData.ToTlvArray();
		}

		private IEnumerable<byte> GetFifoTlvData()
		{
			var retLst = new List<byte>();
			m_FifoDataEntries.ForEach((fifoEntry) =>
			{
				retLst.AddRange(fifoEntry.ToTlvArray());
			});

			return retLst;
		}

		private IEnumerable<byte> GetPciIOsfTlvData()
		{
			return m_PciIOsfData.ToTlvArray();
		}

		private IEnumerable<byte> GetErrorTableTlvData()
		{
			var retLst = new List<byte>();
			m_ErrorTableEntries.ForEach((errorData) =>
			{
				retLst.AddRange(errorData.ToTlvArray());
			});

			return retLst;
		}

		private IEnumerable<byte> GetErrorTableAsSpecialDeviceMemoryTlvData()
		{
			var retLst = new List<byte>();
			m_ErrorTableEntriesAsSpecialDeviceMemory.ForEach((errorData) =>
			{
				// Error tables queued as special device memory use the special-device-memory
				// serializer instead of the plain TLV one.
				retLst.AddRange(errorData.ToSpecialDeviceMemoryTlvArray());
			});

			return retLst;
		}

		private IEnumerable<byte> GetTxFifoConfigTlvData()
		{
			var retLst = new List<byte>();
			m_TxFifoConfigDataEntries.ForEach((txFifoConfig) =>
			{
				// Tx FIFO configs are also serialized in special-device-memory form, while the Rx
				// config slot uses the plain TLV form.
				retLst.AddRange(txFifoConfig.ToSpecialDeviceMemoryTlvArray());
			});

			return retLst;
		}

		private IEnumerable<byte> GetRxFifoConfigTlvData()
		{
			return m_RxFifoConfigData.ToTlvArray();
		}

		private IEnumerable<byte> GetAllMapTlvData()
		{
			var retLst = new List<byte>();
			m_MapDataEntries.ForEach((mapData) =>
			{
				retLst.AddRange(mapData.ToTlvArray());
			});
			
			return retLst;
		}

		private IEnumerable<byte> GetAllMemoryTlvData()
		{
			var retLst = new List<byte>();
			// Descriptor entries get a header built here, with a fixed id and type and a range
			// count equal to their entry count; for example, a descriptor with three
			// MemoryDataEntry items gets NumberOfRanges 3.
			var listOfYoyoDumpData = m_MemoryDescriptorDataEntries.Select(memoryDataEntry =>
			{
				return new YoyoDumpData<IEnumerable<MemoryDataEntry>>
				{
					RegionHeader = new YoyoRegionHeader
					{
						HeaderDescriptor = memoryDataEntry.HeaderDescriptor,
						NumberOfRanges = memoryDataEntry.Data.Count(),
						RegionId = -2147483640,
						RegionType = 9
					},
					Data = memoryDataEntry.Data
				};
			}).ToList();

			// Descriptor-based memory is emitted before dump-based memory within the memory
			// section.
			listOfYoyoDumpData.ForEach((memoryData) =>
			{
				retLst.AddRange(memoryData.ToTlvArray());
			});

			// Dump-based entries keep their own region header and contribute their MemoryData
			// collection as ranges, so both sources serialize through the same
			// YoyoDumpData<IEnumerable<MemoryDataEntry>> path.
			var listOfAllMemoryData = m_MemoryDataEntries.Select(memoryData =>
			{
				return new YoyoDumpData<IEnumerable<MemoryDataEntry>>
				{
					RegionHeader = memoryData.RegionHeader,
					Data = memoryData.Data.MemoryData
				};
			}).ToList();

			listOfAllMemoryData.ForEach((memoryData) =>
			{
				retLst.AddRange(memoryData.ToTlvArray());
			});
			
			return retLst;
		}

		private IEnumerable<byte> GetSwInfoData()
		{
			return m_SwInfoYoyoDumpData.ToTlvArray();
		}

		private IEnumerable<byte> GetFwNotificationData()
		{
			return m_FwNotificationData.ToTlvArray();
		}

		private IEnumerable<byte> GetAllDbgmTlvData()
		{
			var retLst = new List<byte>();
			m_DbgmDataEntries.ForEach((dbgmData) =>
			{
				retLst.AddRange(dbgmData.ToTlvArray());
			});

			return retLst;
		}

		#endregion
	}
}
