/*
 * Writes firmware dump files by handing byte production to an injected TLV formatter and saving
 * the result with a single file write. The Add methods pass each piece of region or software-info
 * data straight to that formatter, which holds it. The Save methods then ask the formatter for the
 * finished byte stream of one kind and write it out. Data must therefore be added before the
 * matching Save call, and the file holds only what the formatter holds at that moment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Types.Extensions.String;
using Evdaren.Data.Dbg;
using Evdaren.Data.DbgBuffer;
using Evdaren.Data.ErrorTable;
using Evdaren.Data.Fifo;
using Evdaren.Data.Formatter.File.Dump.Data;
using Evdaren.Data.Map;
using Evdaren.Data.Memory;
using Evdaren.Data.Notification;
using Evdaren.Data.Pci;
using Evdaren.Data.Software;
using Logger.Core;

namespace Evdaren.Data.Formatter.File.Dump
{
	internal class YoyoDataToDumpFileFormatter : IYoyoDataToDumpFileFormatter
	{
		/// <summary>
		/// Receives every Add call and produces the bytes each Save writes; this class keeps no
		/// data of its own.
		/// </summary>
		private readonly IYoyoDataToTlvFormatter m_YoyoDataToTlvFormatter;

		internal YoyoDataToDumpFileFormatter(IYoyoDataToTlvFormatter yoyoDataToTlvFormatter)
		{
			m_YoyoDataToTlvFormatter = yoyoDataToTlvFormatter;
		}

		/// <summary>
		/// Defaults to the Wi-Fi kind, so it produces the same file as SaveWifiData.
		/// </summary>
		public void SaveData(string dumpFilePath)
		{
			SaveWifiData(dumpFilePath);
		}

		public void SaveWifiData(string dumpFilePath)
		{
			// Null and empty paths are rejected before any bytes are built; whitespace-only paths
			// are not caught here.
			if (string.IsNullOrEmpty(dumpFilePath))
			{
				throw new ArgumentException("dumpFilePath is empty.");
			}

			var dataToDump = m_YoyoDataToTlvFormatter.GetAllWiFiTlvData();
			// The whole stream is turned into one array and written in one call, which replaces
			// any existing file at that path; the path first goes through AlignFilePathToLongPath.
			System.IO.File.WriteAllBytes(dumpFilePath.AlignFilePathToLongPath(), dataToDump.ToArray());
		}

		public void SaveMfuartData(string dumpFilePath)
		{
			if (string.IsNullOrEmpty(dumpFilePath))
			{
				throw new ArgumentException("dumpFilePath is empty.");
			}

			var dataToDump = m_YoyoDataToTlvFormatter.GetAllMfuartTlvData();
			// Same flow as the Wi-Fi save; only the stream kind requested from the formatter
			// differs.
			System.IO.File.WriteAllBytes(dumpFilePath.AlignFilePathToLongPath(), dataToDump.ToArray());
		}

		public void SaveBtData(string dumpFilePath)
		{
			if (string.IsNullOrEmpty(dumpFilePath))
			{
				throw new ArgumentException("dumpFilePath is empty.");
			}

			var dataToDump = m_YoyoDataToTlvFormatter.GetAllBtTlvData();
			System.IO.File.WriteAllBytes(dumpFilePath.AlignFilePathToLongPath(), dataToDump.ToArray());
		}

		/// <summary>
		/// Each Add method forwards its argument unchanged; the injected formatter decides whether
		/// an entry is kept, dropped, deduplicated or replaced.
		/// </summary>
		public void AddSwInfoData(YoyoDumpDescriptorData<IYoyoDumpSwInfo> swInfoDataEntry)
		{
			m_YoyoDataToTlvFormatter.AddSwInfoData(swInfoDataEntry);
		}

		public void AddMemoryDataFromDumpDescriptor(YoyoDumpDescriptorData<IEnumerable<MemoryDataEntry>> memoryDataEntry)
		{
			m_YoyoDataToTlvFormatter.AddMemoryDataFromDumpDescriptor(memoryDataEntry);
		}

		public void AddMemoryDataFromDumpData(YoyoDumpData<IFwMemoryRegionData> memoryDataEntry)
		{
			m_YoyoDataToTlvFormatter.AddMemoryDataFromDumpData(memoryDataEntry);
		}

		public void AddMapData(YoyoDumpData<IFwMapRegionData> mapDumpData)
		{
			m_YoyoDataToTlvFormatter.AddMapData(mapDumpData);
		}

		public void AddFwNotificationData(YoyoDumpData<IFwNotificationRegionData> fwNotificationData)
		{
			m_YoyoDataToTlvFormatter.AddFwNotificationData(fwNotificationData);
		}

		public void AddDebugMonitorData(YoyoDumpData<IDbgmFwRegionData> dbgmData)
		{
			m_YoyoDataToTlvFormatter.AddDebugMonitorData(dbgmData);
		}

		public void AddErrorTableData(YoyoDumpData<IFwErrorTableRegionData> errorTableData)
		{
			m_YoyoDataToTlvFormatter.AddErrorTableData(errorTableData);
		}

		public void AddErrorTableDataAsSpecialDeviceMemory(YoyoDumpData<IFwErrorTableRegionData> errorTableData)
		{
			m_YoyoDataToTlvFormatter.AddErrorTableDataAsSpecialDeviceMemory(errorTableData);
		}

		public void AddDebugBufferConfigDataAsSpecialDeviceMemory(YoyoDumpData<IDebugBufferFwRegionData> debugBufferData)
		{
			m_YoyoDataToTlvFormatter.AddDebugBufferConfigDataAsSpecialDeviceMemory(debugBufferData);
		}

		public void AddPciIOsfConfigData(YoyoDumpData<IPciIOsfRegionData> pciIOsfData)
		{
			m_YoyoDataToTlvFormatter.AddPciIOsfConfigData(pciIOsfData);
		}

		public void AddFifoData(YoyoDumpData<IFwFifoRegionData> fifoData)
		{
			m_YoyoDataToTlvFormatter.AddFifoData(fifoData);
		}

		public void AddFifoConfigData(YoyoDumpData<IFwTxFifoConfigRegion> fifoConfigDumpData)
		{
			m_YoyoDataToTlvFormatter.AddFifoConfigData(fifoConfigDumpData);
		}

		public void AddFifoConfigData(YoyoDumpData<IFwRxFifoConfigRegion> fifoConfigDumpData)
		{
			m_YoyoDataToTlvFormatter.AddFifoConfigData(fifoConfigDumpData);
		}
	}
}
