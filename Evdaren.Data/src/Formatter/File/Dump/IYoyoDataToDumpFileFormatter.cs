using System.Collections.Generic;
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

namespace Evdaren.Data.Formatter.File.Dump
{
    /// <summary>
    /// Collects regions (the Add methods of <see cref="IYoyoDataToTlvFormatter"/>) and writes them
    /// as a dump file.
    /// </summary>
    internal interface IYoyoDataToDumpFileFormatter : IYoyoDataCollector
    {
        void SaveData(string dumpFilePath);

        void SaveWifiData(string dumpFilePath);

        void SaveMfuartData(string dumpFilePath);

        void SaveBtData(string dumpFilePath);
    }

    /// <summary>
    /// Collects regions and returns them as the bytes of a dump file.
    /// </summary>
    internal interface IYoyoDataToTlvFormatter : IYoyoDataCollector
    {
        IEnumerable<byte> GetAllWiFiTlvData();

        IEnumerable<byte> GetAllBtTlvData();

        IEnumerable<byte> GetAllMfuartTlvData();
    }

    /// <summary>
    /// Add methods shared by both collectors. Regions are gathered first and written out by a later
    /// Save or Get call.
    /// </summary>
    internal interface IYoyoDataCollector
    {
        void AddSwInfoData(YoyoDumpDescriptorData<IYoyoDumpSwInfo> swInfoDataEntry);
        /// <summary>
        /// Memory comes either as a descriptor with raw entries, whose header is made on write, or
        /// as region data with a full header.
        /// </summary>
        void AddMemoryDataFromDumpDescriptor(YoyoDumpDescriptorData<IEnumerable<MemoryDataEntry>> memoryDataEntry);
        void AddMemoryDataFromDumpData(YoyoDumpData<IFwMemoryRegionData> memoryDataEntry);
        void AddMapData(YoyoDumpData<IFwMapRegionData> mapDumpData);
        void AddFwNotificationData(YoyoDumpData<IFwNotificationRegionData> fwNotificationData);
        void AddDebugMonitorData(YoyoDumpData<IDbgmFwRegionData> dbgmData);
        void AddErrorTableData(YoyoDumpData<IFwErrorTableRegionData> errorTableData);
        /// <summary>
        /// Takes the same error table data as AddErrorTableData but adds it as a special device
        /// memory region.
        /// </summary>
        void AddErrorTableDataAsSpecialDeviceMemory(YoyoDumpData<IFwErrorTableRegionData> errorTableData);
        void AddDebugBufferConfigDataAsSpecialDeviceMemory(YoyoDumpData<IDebugBufferFwRegionData> debugBufferData);
        void AddPciIOsfConfigData(YoyoDumpData<IPciIOsfRegionData> pciIOsfData);
        void AddFifoData(YoyoDumpData<IFwFifoRegionData> fifoData);
        /// <summary>
        /// Overloads are chosen by the region interface. The Tx form carries its own memory type,
        /// base and size, while the Rx form carries map data.
        /// </summary>
        void AddFifoConfigData(YoyoDumpData<IFwTxFifoConfigRegion> fifoConfigDumpData);
        void AddFifoConfigData(YoyoDumpData<IFwRxFifoConfigRegion> fifoConfigDumpData);
    }
}
