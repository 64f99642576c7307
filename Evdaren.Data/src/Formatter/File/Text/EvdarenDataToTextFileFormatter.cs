/*
 * Turns one decoded dump region into one or more ".lst" text files and returns the paths it wrote.
 * FormatEvdarenDataToTextFile picks a Save method from the runtime type of the region data. That
 * method builds (file name, StringBuilder) pairs, starting each text with the region header's
 * ToStringYoyoFormat line and mostly writing hex "key=0x…" lines. The entry point then creates the
 * output directory under a static lock and writes each builder to "<name>.lst". The software info
 * passed to the constructor is read only by the debug-module formatter, which embeds its text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Types.Extensions.Integer;
using Types.Extensions.String;
using Evdaren.Data.Dbg;
using Evdaren.Data.DbgBuffer;
using Evdaren.Data.Defs;
using Evdaren.Data.ErrorTable;
using Evdaren.Data.Fifo;
using Evdaren.Data.Formatter.Context;
using Evdaren.Data.Map;
using Evdaren.Data.Memory;
using Evdaren.Data.Notification;
using Evdaren.Data.Pci;
using Evdaren.Data.Pci.Extensions;
using Evdaren.Data.Region;
using Evdaren.Data.Region.Extensions;
using Evdaren.Data.Software;
using Evdaren.Data.Software.Extensions;

namespace Evdaren.Data.Formatter.File.Text
{
    /// <summary>
    /// Holds no per-call state: every Save method builds fresh StringBuilders, so one instance can
    /// format many regions.
    /// </summary>
    internal class EvdarenDataToTextFileFormatter : IEvdarenDataToTextFileFormatter
    {
        /// <summary>
        /// Shared by all instances, so the directory exists-check and create step runs on one
        /// thread at a time.
        /// </summary>
        private static readonly object DirSyncObj = new object();
        /// <summary>
        /// Read only by SaveFwDbgData, which appends this info's text under the header. If it is
        /// null, that section is left out.
        /// </summary>
        private readonly IEvdarenDumpSwInfo m_DumpSwInfo;

        internal EvdarenDataToTextFileFormatter(IEvdarenDumpSwInfo dumpSwInfo)
        {
            m_DumpSwInfo = dumpSwInfo;
        }

        /// <summary>
        /// Returns the full paths of the files written, in the order the pairs were produced. It
        /// returns an empty sequence, and touches no directory, when the region type matches no
        /// case or the chosen formatter yields no pairs, for example a FIFO region with no entries.
        /// </summary>
        public IEnumerable<string> FormatEvdarenDataToTextFile(EvdarenFileFormatterContext fileFormatterContext)
        {
            // FileName/StringBuilder
            IEnumerable<System.Tuple<string, StringBuilder>> fileFormatDataTuples = Enumerable.Empty<System.Tuple<string, StringBuilder>>();

            var fwRegionData = fileFormatterContext.DumpData.Data;
            var fwRegionHeader = fileFormatterContext.DumpData.RegionHeader;

            // Type patterns are tried top to bottom and the first match wins. An object that
            // implements both IFwVirtualMemoryRegionData and IFwMemoryRegionData is formatted as
            // virtual memory.
            switch (fwRegionData)
            {
                case IFwErrorTableRegionData fwErrorTableRegionData:
                    fileFormatDataTuples = SaveFwErrorTableData(fwErrorTableRegionData, fwRegionHeader);
                    break;

                case IDbgmFwRegionData dbgmFwRegionData:
                    fileFormatDataTuples = SaveFwDbgData(dbgmFwRegionData, fwRegionHeader);
                    break;

                // Here the region data is itself the software info. It is formatted directly, not
                // the m_DumpSwInfo held by the instance.
                case IEvdarenDumpSwInfo dumpSwInfo:
                    fileFormatDataTuples = SaveSwInfoData(dumpSwInfo, fwRegionHeader);
                    break;

                case IFwVirtualMemoryRegionData fwMemoryRegionData:
                    fileFormatDataTuples = SaveFwVirtualMemoryData(fwMemoryRegionData, fwRegionHeader);
                    break;

                case IFwMemoryRegionData fwMemoryRegionData:
                    fileFormatDataTuples = SaveFwMemoryData(fwMemoryRegionData, fwRegionHeader);
                    break;

                case IFwMapRegionData fwMapRegionData:
                    fileFormatDataTuples = SaveFwMapData(fwMapRegionData, fwRegionHeader);
                    break;

                case IFwNotificationRegionData fwNotificationRegionData:
                    fileFormatDataTuples = SaveFwNotificationData(fwNotificationRegionData, fwRegionHeader);
                    break;

                case IPciIOsfRegionData fwPciIOsfRegionData:
                    fileFormatDataTuples = SaveFwPciIOsfData(fwPciIOsfRegionData, fwRegionHeader);
                    break;

                case IFwRxFifoRegionData fwRxFifoRegionData:
                    fileFormatDataTuples = SaveFwRxFifoData(fwRxFifoRegionData, fwRegionHeader);
                    break;

                case IFwTxFifoRegionData fwTxFifoRegionData:
                    fileFormatDataTuples = SaveFwTxFifoData(fwTxFifoRegionData, fwRegionHeader);
                    break;

                case IFwTxFifoConfigRegion fwTxFifoConfigRegion:
                    fileFormatDataTuples = SaveFwTxFifoConfigData(fwTxFifoConfigRegion, fwRegionHeader);
                    break;

                case IFwRxFifoConfigRegion fwRxFifoConfigRegion:
                    fileFormatDataTuples = SaveFwRxFifoConfigData(fwRxFifoConfigRegion, fwRegionHeader);
                    break;

                case IDebugBufferFwRegionData debugBufferFwRegionData:
                    fileFormatDataTuples = SaveDebugBufferFwRegionData(debugBufferFwRegionData, fwRegionHeader);
                    break;

                // An unrecognised region type leaves the empty sequence, and the early return
                // below follows.
                default:
                    break;
            }

            // Returning here before the directory step means no empty output folder is created for
            // regions that produce nothing.
            if (!fileFormatDataTuples.Any())
            {
                return Enumerable.Empty<string>();
            }

            // The directory path goes through AlignPathToLongPath once. Every file path below is
            // combined from this form.
            var directoryDir = fileFormatterContext.DirectoryPath.AlignPathToLongPath();

            lock (DirSyncObj)
            {
                if (!Directory.Exists(directoryDir))
                {
                    Directory.CreateDirectory(directoryDir);
                }
            }

            List<string> fileNames = new List<string>();

            // Each pair becomes one file. WriteAllText replaces an existing file, so two pairs
            // with the same name leave only the later text on disk, and that path is listed twice.
            fileFormatDataTuples.ToList().ForEach(tuple =>
            {
                // The pair's name gets the ".lst" extension. For example, a pair named "TxFifo_2"
                // becomes "<dir>/TxFifo_2.lst".
                var filePath = Path.Combine(directoryDir, $"{tuple.Item1}.lst");

                filePath = filePath.AlignFilePathToLongPath();

                System.IO.File.WriteAllText(filePath, tuple.Item2.ToString());

                fileNames.Add(filePath);
            });

            return fileNames;
        }

        /// <summary>
        /// One file for the TX FIFO configuration region. Region-level fields come first: the size
        /// is padded to 4 hex digits, while per-FIFO values use 8. Then each FIFO gets a block
        /// preceded by a blank line.
        /// </summary>
        private IEnumerable<Tuple<string, StringBuilder>> SaveFwTxFifoConfigData(IFwTxFifoConfigRegion txFifoConfigRegion, EvdarenRegionHeader fwRegionHeader)
        {
            var builder = new StringBuilder();

            builder.AppendLine(fwRegionHeader.ToStringYoyoFormat());
            builder.AppendLine($"SpecialMemoryType={txFifoConfigRegion.SpecialMemoryType}");
            builder.AppendLine($"BaseAddress=0x{txFifoConfigRegion.BaseAddress:X8}");
            builder.AppendLine($"Size=0x{txFifoConfigRegion.Size:X4}");

            // Blocks are numbered by their position in TxFifoConfigParams (0, 1, 2…), not by any
            // index stored in the entries.
            var fifoIndex = 0;

            foreach (var txFifoConfigParam in txFifoConfigRegion.TxFifoConfigParams)
            {
                builder.AppendLine();
                builder.AppendLine($"baseAddr[{fifoIndex}]=0x{txFifoConfigParam.FifoParams.BaseAddress:X8}");
                builder.AppendLine($"Size[{fifoIndex}]=0x{txFifoConfigParam.FifoParams.Size:X8}");
                builder.AppendLine($"wrPtr[{fifoIndex}]=0x{txFifoConfigParam.FifoRegisterDataEntry.WrPtr:X8}");
                builder.AppendLine($"hbusWrPtr[{fifoIndex}]=0x{txFifoConfigParam.FifoRegisterDataEntry.HBusWrPtr:X8}");
                builder.AppendLine($"rdPtr[{fifoIndex}]=0x{txFifoConfigParam.FifoRegisterDataEntry.RdPtr:X8}");
                builder.AppendLine($"fencePtr[{fifoIndex}]=0x{txFifoConfigParam.FifoRegisterDataEntry.FencePtr:X8}");

                ++fifoIndex;
            }

            return new[]
            {
                new Tuple<string, StringBuilder>(fwRegionHeader.HeaderDescriptor.RegionName, builder)
            };
        }

        /// <summary>
        /// One file for the RX FIFO configuration region. Unlike the TX variant, each block is
        /// labelled by a name rather than a position, and the region size is printed with 8 hex
        /// digits.
        /// </summary>
        private IEnumerable<Tuple<string, StringBuilder>> SaveFwRxFifoConfigData(IFwRxFifoConfigRegion rxFifoConfigRegion, EvdarenRegionHeader fwRegionHeader)
        {
            var builder = new StringBuilder();

            builder.AppendLine(fwRegionHeader.ToStringYoyoFormat());
            builder.AppendLine($"Size=0x{rxFifoConfigRegion.Size:X8}");

            foreach (var txFifoConfigParam in rxFifoConfigRegion.TxFifoConfigParams)
            {
                // The label comes straight from FifoDefs.RxFifoNames by the entry's FifoIndex.
                // There is no NoFifoNameFound fallback here, unlike SaveFwRxFifoData, so the index
                // has to be a key there.
                var fifoName = FifoDefs.RxFifoNames[txFifoConfigParam.FifoIndex];
                builder.AppendLine();
                builder.AppendLine($"baseAddr[{fifoName}]=0x{txFifoConfigParam.FifoParams.BaseAddress:X8}");
                builder.AppendLine($"size[{fifoName}]=0x{txFifoConfigParam.FifoParams.Size:X8}");
                builder.AppendLine($"wrPtr[{fifoName}]=0x{txFifoConfigParam.FifoRegisterDataEntry.WrPtr:X8}");
                builder.AppendLine($"rdPtr[{fifoName}]=0x{txFifoConfigParam.FifoRegisterDataEntry.RdPtr:X8}");
                builder.AppendLine($"fencePtr[{fifoName}]=0x{txFifoConfigParam.FifoRegisterDataEntry.FencePtr:X8}");
            }

            return new[]
            {
                new Tuple<string, StringBuilder>(fwRegionHeader.HeaderDescriptor.RegionName, builder)
            };
        }

        /// <summary>
        /// Produces one file per RX FIFO entry, each laid out by SaveFifoData.
        /// </summary>
        private IEnumerable<Tuple<string, StringBuilder>> SaveFwRxFifoData(IFwRxFifoRegionData rxFifoRegion, EvdarenRegionHeader regionHeader)
        {
            var rxFifoFileDataList = new List<Tuple<string, StringBuilder>>();

            foreach (var fiFoDataEntry in rxFifoRegion.FiFoDataEntries)
            {
                var builder = new StringBuilder();
                // With zero or one entries, the file takes the region name, or "" if that is null.
                // With more entries, each file is named from RxFifoFileNames by its FifoIndex.
                // Count() re-enumerates FiFoDataEntries on every pass.
                var fileName = rxFifoRegion.FiFoDataEntries.Count() <= 1 ? regionHeader.HeaderDescriptor.RegionName ?? "" : FifoDefs.RxFifoFileNames[fiFoDataEntry.FifoIndex];
                // The label inside the file falls back to FifoDefs.NoFifoNameFound when the index
                // has no entry in RxFifoNames.
                var fifoName = FifoDefs.RxFifoNames.ContainsKey(fiFoDataEntry.FifoIndex) ? FifoDefs.RxFifoNames[fiFoDataEntry.FifoIndex] : FifoDefs.NoFifoNameFound;

                // The pair is stored before the builder is filled. StringBuilder is a reference
                // type, so the text SaveFifoData appends afterwards still ends up in this pair.
                rxFifoFileDataList.Add(new Tuple<string, StringBuilder>(fileName, builder));

                SaveFifoData(regionHeader, builder, fifoName, fiFoDataEntry);
            }

            return rxFifoFileDataList;
        }

        /// <summary>
        /// Produces one file per TX FIFO entry, each laid out by SaveFifoData with the label
        /// "TxFifo=&lt;index&gt;".
        /// </summary>
        private IEnumerable<Tuple<string, StringBuilder>> SaveFwTxFifoData(IFwTxFifoRegionData txFifoRegion, EvdarenRegionHeader regionHeader)
        {
            var txFifoFileDataList = new List<Tuple<string, StringBuilder>>();

            foreach (var fiFoDataEntry in txFifoRegion.FiFoDataEntries)
            {
                var builder = new StringBuilder();
                // If the region name contains "$", every "$" is replaced by the FIFO index: "Tx$"
                // with index 3 gives "Tx3". Otherwise "_<index>" is appended: "TxFifo" with index
                // 3 gives "TxFifo_3".
                var fileName = regionHeader.HeaderDescriptor.RegionName.Contains("$")? regionHeader.HeaderDescriptor.RegionName.Replace("$",fiFoDataEntry.FifoIndex.ToString()):$"{regionHeader.HeaderDescriptor.RegionName}_{ fiFoDataEntry.FifoIndex }";


                txFifoFileDataList.Add(new Tuple<string, StringBuilder>(fileName, builder));

                SaveFifoData(regionHeader, builder, $"TxFifo={fiFoDataEntry.FifoIndex}", fiFoDataEntry);
            }

            return txFifoFileDataList;
        }

        /// <summary>
        /// Shared layout for a FIFO file: header, label, size, a Registers section and a Data
        /// section. The caller creates the builder and has already registered it under its file
        /// name.
        /// </summary>
        private void SaveFifoData(EvdarenRegionHeader header, StringBuilder builder, string fifoName, FiFoDataEntry entry)
        {
            builder.AppendLine(header.ToStringYoyoFormat());
            builder.AppendLine(fifoName ?? "");
            // Size is the element count of FifoData in hex, padded to 4 digits: 64 bytes gives
            // "Size=0x0040". When FifoData is null, the null interpolates as empty text and the
            // line reads just "Size=0x".
            builder.AppendLine($"Size=0x{entry.FifoData?.Count():X4}");
            builder.AppendLine();

            // Registers is enumerated directly, so it must not be null. An empty list prints the
            // "No Registers Were Reported" line instead.
            if(entry.Registers.Any())
            {
                builder.AppendLine("Registers:");

                foreach (var fifoRegister in entry.Registers)
                {
                    // A register's name is looked up by address first, then by its FifoName in
                    // FifoRegisterNamesMap. A register matching neither map prints nothing.
                    if (FifoDefs.FifoRegisterAddressesToNamesMap.ContainsKey(fifoRegister.Address))
                    {
                        builder.AppendLine($"{FifoDefs.FifoRegisterAddressesToNamesMap[fifoRegister.Address]}=0x{fifoRegister.Value:X8}");
                    }
                    else if (FifoDefs.FifoRegisterNamesMap.ContainsKey(fifoRegister.FifoName))
                    {
                        builder.AppendLine($"{FifoDefs.FifoRegisterNamesMap[fifoRegister.FifoName]}=0x{fifoRegister.Value:X8}");
                    }
                }
            }
            else
            {
                builder.AppendLine("No Registers Were Reported");
            }

            builder.AppendLine();

            builder.AppendLine("Data:");

            // The FIFO data is copied to a byte array once, so BitConverter can read it by offset.
            var data = entry.FifoData?.ToArray();

            // The upper bound is AlignToLowDword of the byte count, and the loop steps four bytes
            // at a time. If FifoData is null, data?.Length is null, the comparison is false, and
            // no data lines follow the "Data:" heading.
            for(var iData = 0; iData < data?.Length.AlignToLowDword(); iData+=4)
            {
                // BitConverter reads four bytes in the machine's byte order. On a little-endian
                // host, the bytes 01 02 03 04 print as 0x04030201.
                builder.AppendLine($"0x{BitConverter.ToUInt32(data, iData):X8}");
            }
        }

        /// <summary>
        /// One file for the debug-module region: region header, the software info text if any, the
        /// module's own header line with a size, then every word on its own line.
        /// </summary>
        private IEnumerable<Tuple<string, StringBuilder>> SaveFwDbgData(IDbgmFwRegionData dbgmFwRegionData, EvdarenRegionHeader header)
        {
            var builder = new StringBuilder();
            // Materialised once, so Count and ForEach below see the same words without enumerating
            // the source twice.
            var dbgmData = dbgmFwRegionData.DbgmData.ToList();

            builder.AppendLine(header.ToStringYoyoFormat());

            // Reuses SaveSwInfoData only for its builder. The pair's file name is ignored, and a
            // null m_DumpSwInfo yields no pair, so the block is skipped.
            var routerData = SaveSwInfoData(m_DumpSwInfo, header);
            if (routerData.Any())
            {
                builder.AppendLine(routerData.First().Item2.ToString());
            }

            builder.AppendLine();
            // The size is the word count times four, in bytes: 16 words give "Size=0x00000040". It
            // is appended to the header-data text with no separator, so any spacing has to come
            // from that text.
            builder.AppendLine(dbgmFwRegionData.HeaderData.ToStringYoyoFormat() + $"Size=0x{dbgmData.Count * 4:X8}");
            builder.AppendLine();
            builder.AppendLine();

            dbgmData.ForEach(d =>
            {
                builder.AppendLine($"0x{d:X8}");
            });

            return new[]
            {
                new Tuple<string, StringBuilder>(header.HeaderDescriptor.RegionName, builder)
            };
        }

        /// <summary>
        /// Wraps the software info's own ToStringData builder under the region name. A null info
        /// yields an empty sequence, which the entry point treats as "nothing to write".
        /// </summary>
        private IEnumerable<Tuple<string, StringBuilder>> SaveSwInfoData(IEvdarenDumpSwInfo swInfo, EvdarenRegionHeader header)
        {
            if(swInfo == null)
            {
                return Enumerable.Empty<Tuple<string, StringBuilder>>();
            }

            return new[]
            {
                new Tuple<string, StringBuilder>(header.HeaderDescriptor.RegionName, swInfo.ToStringData())
            };
        }

        /// <summary>
        /// One file listing the error table by reflection: every instance property, public and
        /// non-public, of the table's runtime type. Array properties print one "Name[i]=0x…" line
        /// per element. The line order follows what GetProperties returns.
        /// </summary>
        private IEnumerable<Tuple<string, StringBuilder>> SaveFwErrorTableData(IFwErrorTableRegionData fwErrorTableRegionData, EvdarenRegionHeader header)
        {
            var builder = new StringBuilder();
            var properties = fwErrorTableRegionData.ErrorTable.GetType().GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).ToList();

            builder.AppendLine(header.ToStringYoyoFormat());
            builder.AppendLine($"BaseAddress=0x{fwErrorTableRegionData.MemoryData.Address:X8}");
            // Size is the number of memory data words times four. Three words give
            // "Size=0x0000000C".
            builder.AppendLine($"Size=0x{fwErrorTableRegionData.MemoryData.Data.Count() * 4:X8}");
            builder.AppendLine();

            foreach (var propertyInfo in properties)
            {
                if (propertyInfo.PropertyType.IsArray)
                {
                    var array = propertyInfo.GetValue(fwErrorTableRegionData.ErrorTable) as Array;

                    for (var i = 0; i < array.Length; i++)
                    {
                        // The X8 format is applied to each element through its boxed value, so the
                        // elements are expected to be integer types.
                        builder.AppendLine($"{propertyInfo.Name}[{i}]=0x{array.GetValue(i):X8}");
                    }
                }
                else
                {
                    builder.AppendLine($"{propertyInfo.Name}=0x{propertyInfo.GetValue(fwErrorTableRegionData.ErrorTable):X8}");
                }
            }

            return new[]
            {
                new Tuple<string, StringBuilder>(header.HeaderDescriptor.RegionName, builder)
            };
        }

        /// <summary>
        /// One file for the map region: a byte size (entries × 4), then one "0xAddress=0xValue"
        /// line per entry, in source order.
        /// </summary>
        private IEnumerable<Tuple<string, StringBuilder>> SaveFwMapData(IFwMapRegionData mapRegionData, EvdarenRegionHeader header)
        {
            var builder = new StringBuilder();
            var data = mapRegionData.MapData.ToList();

            // The "?? " guard makes a null header string print as an empty first line.
            builder.AppendLine(header.ToStringYoyoFormat() ?? "");
            builder.AppendLine($"Size=0x{data.Count * 4:X8}");
            builder.AppendLine();

            data.ForEach(d =>
            {
                builder.AppendLine($"0x{d.Address:X8}=0x{d.Value:X8}");
            });

            return new[]
            {
                new Tuple<string, StringBuilder>(header.HeaderDescriptor.RegionName, builder)
            };
        }

        /// <summary>
        /// One file for the memory region, printing each word with its address. The size line sums
        /// the words of all chunks times four.
        /// </summary>
        private IEnumerable<Tuple<string, StringBuilder>> SaveFwMemoryData(IFwMemoryRegionData fwMemoryRegionData, EvdarenRegionHeader header)
        {
            var builder = new StringBuilder();

            builder.AppendLine(header.ToStringYoyoFormat());
            var size = fwMemoryRegionData.MemoryData.Sum(data => data.Data.Count() * 4);
            builder.AppendLine($"Size=0x{size:X8}");
            builder.AppendLine();

            // Tracks a running address across chunks. A chunk only moves it forward when its own
            // Address is higher. Otherwise printing continues from where the previous chunk ended.
            uint address = 0;

            foreach (var memData in fwMemoryRegionData.MemoryData)
            {
                // Example: chunk A at 0x1000 with two words prints 0x1000 and 0x1004, leaving the
                // address at 0x1008. Chunk B, starting at 0x1004 with one word, then prints at
                // 0x1008, not 0x1004.
                if (memData.Address > address)
                {
                    address = memData.Address;
                }

                memData.Data.ToList().ForEach(data =>
                {
                    builder.AppendLine($"0x{address:X8}=0x{data:X8}");
                    address = address + 4;
                });
            }

            return new[]
            {
                new Tuple<string, StringBuilder>(header.HeaderDescriptor.RegionName, builder)
            };
        }

        /// <summary>
        /// Like SaveFwMemoryData, but the chunks' own addresses are never read. Each word is
        /// numbered by its byte offset from 0, continuing across chunks.
        /// </summary>
        private IEnumerable<Tuple<string, StringBuilder>> SaveFwVirtualMemoryData(IFwVirtualMemoryRegionData fwMemoryRegionData, EvdarenRegionHeader header)
        {
            var builder = new StringBuilder();

            builder.AppendLine(header.ToStringYoyoFormat());
            var size = fwMemoryRegionData.MemoryData.Sum(data => data.Data.Count() * 4);
            builder.AppendLine($"Size=0x{size:X8}");
            builder.AppendLine();

            // Example: chunks of three and two words print offsets 0x0, 0x4 and 0x8, then 0xC and
            // 0x10.
            uint address = 0;

            fwMemoryRegionData.MemoryData.ToList().ForEach(memData =>
            {
                memData.Data.ToList().ForEach(data =>
                {
                    builder.AppendLine($"0x{address:X8}=0x{data:X8}");
                    address = address + 4;
                });
            });

            return new[]
            {
                new Tuple<string, StringBuilder>(header.HeaderDescriptor.RegionName, builder)
            };
        }

        /// <summary>
        /// One file for the notification region: group and command IDs in unpadded hex, then the
        /// payload as 32-bit words.
        /// </summary>
        private IEnumerable<Tuple<string, StringBuilder>> SaveFwNotificationData(IFwNotificationRegionData notificationRegionData, EvdarenRegionHeader header)
        {
            var builder = new StringBuilder();
            var dataArray = notificationRegionData.NotificationData.ToArray();

            // Pads the payload up to the next multiple of four bytes. Six bytes give remain 2 and
            // alignToAdd 2, so eight bytes, printed as two words.
            var remain = dataArray.Length % 4;
            // When remain is 0 it is reused as the padding amount, so an already aligned payload
            // is left the same length.
            var alignToAdd = remain == 0? remain : 4 - remain;

            var oldSize = dataArray.Length;
            Array.Resize(ref dataArray, oldSize + alignToAdd);

            // The added tail bytes are set to zero, so a partial last word is completed with
            // zeros.
            for (var i = oldSize; i < dataArray.Length; i++)
            {
                dataArray[i] = 0;
            }

            builder.AppendLine(header.ToStringYoyoFormat());
            builder.AppendLine();
            builder.AppendLine($"Group=0x{notificationRegionData.GroupId:X}");
            builder.AppendLine($"Id=0x{notificationRegionData.CmdId:X}");

            for (var i = 0; i < dataArray.Length; i += 4)
            {
                builder.AppendLine($"0x{BitConverter.ToUInt32(dataArray, i):X8}");
            }

            return new[]
            {
                new Tuple<string, StringBuilder>(header.HeaderDescriptor.RegionName, builder)
            };
        }

        /// <summary>
        /// One file for the PCI config region. It holds a raw dump of the config bytes as
        /// offset/word pairs, then the same bytes viewed through the version 0, 1 and 2 structure
        /// interfaces, each listed field by field.
        /// </summary>
        private IEnumerable<Tuple<string, StringBuilder>> SaveFwPciIOsfData(IPciIOsfRegionData pciIOsfRegionData, EvdarenRegionHeader header)
        {
            var builder = new StringBuilder();

            builder.AppendLine(header.ToStringYoyoFormat());

            //Raw
            var hederPropertyName = "Pci Config Raw Data:";
            builder.AppendLine(hederPropertyName);

            // Aggregate without a seed uses the first element as the seed, so the lambda runs n-1
            // times and writes n-1 underscores before the line break. The raw header "Pci Config
            // Raw Data:" has 20 characters, giving 19 underscores. A zero length would make
            // Aggregate throw on the empty range.
            void SpaceAndUnderlines(int underlineLength)
            {
                Enumerable.Range(0, underlineLength).Aggregate((seed, current) =>
                                              {
                                                  builder.Append("_");
                                                  return current;
                                              });

                builder.AppendLine();
            }

            SpaceAndUnderlines(hederPropertyName.Length);

            var bytesArray = pciIOsfRegionData.PciIOsfConfigData.Data.ToArray();

            // Each line shows the byte offset and the word there: the second line is
            // "0x00000004=0x…". Every ToUInt32 call needs four bytes from i, so the raw byte count
            // has to be a multiple of four.
            for (var i = 0; i < bytesArray.Length; i += 4)
            {
                builder.AppendLine($"0x{i:X8}=0x{BitConverter.ToUInt32(bytesArray, i):X8}");
            }

            builder.AppendLine();

            // CastAs reinterprets the same config data as TPciIOsfType. Then each public property
            // that the type itself declares is printed through ReadProperty. For an interface
            // type, GetProperties does not include members of the interfaces it inherits.
            void ReadData<TPciIOsfType>() where TPciIOsfType : Evdaren.Data.Pci.Data.IPciIOsfDataStruct
            {
                var pciIOsfData = pciIOsfRegionData.PciIOsfConfigData.CastAs<TPciIOsfType>();

                foreach (var propertyInfo in typeof(TPciIOsfType).GetProperties())
                {
                    ReadProperty(propertyInfo, propertyInfo.Name, pciIOsfData);
                }
            }

            // Recursive printer. Primitive values print as "name: 0x…". Arrays print one line per
            // primitive element, or recurse into a non-primitive element's runtime properties
            // under "name[i].sub". Any other type recurses into the declared property type.
            void ReadProperty(PropertyInfo propertyInfo,string propertyName, object obj)
            {
                if (propertyInfo.PropertyType.IsPrimitive)
                {
                    builder.AppendLine($"{propertyName}: 0x{propertyInfo.GetValue(obj):X}");
                }
                else if (propertyInfo.PropertyType.IsArray)
                {
                    var array = propertyInfo.GetValue(obj) as Array;

                    for (var i = 0; i < array.Length; i++)
                    {
                        var data = array.GetValue(i);
                        if (data.GetType().IsPrimitive)
                        {
                            builder.AppendLine($"{propertyName}[{i}]: 0x{data:X}");
                        }
                        else
                        {
                            foreach (var d in data.GetType().GetProperties())
                            {
                                ReadProperty(d, $"{propertyName}[{i}].{d.Name}", data);
                            }
                        }
                    }
                }
                else
                {
                    // Nested members are printed under their own names only, without the parent's
                    // name. A property Hdr whose type has Id prints "Id: 0x…", not "Hdr.Id".
                    var propertyValue = propertyInfo.GetValue(obj);
                    foreach (var prop in propertyInfo.PropertyType.GetProperties())
                    {
                        ReadProperty(prop, prop.Name, propertyValue);
                    }
                }
            }

            //V0
            {
                // Prints "Pci Config Ver0:" and then 15 underscores: the 14-character base plus 2
                // is 16, and the helper writes one fewer.
                var pciIOsfHederPropertyName = "Pci Config Ver";
                builder.AppendLine($"{pciIOsfHederPropertyName}{0}:");
                SpaceAndUnderlines(pciIOsfHederPropertyName.Length + 2);
                ReadData<Evdaren.Data.Pci.Data.Ver0.IPciIOsfDataStructVer0>();
            }

            builder.AppendLine();

            //V1
            {
                // Same section layout as version 0, but the bytes are viewed as the version 1
                // structure.
                var pciIOsfHederPropertyName = "Pci Config Ver";
                builder.AppendLine($"{pciIOsfHederPropertyName}{1}:");
                SpaceAndUnderlines(pciIOsfHederPropertyName.Length + 2);
                ReadData<Evdaren.Data.Pci.Data.Ver1.IPciIOsfDataStructVer1>();
            }

            builder.AppendLine();

            //V2
            {
                // Same section layout again for version 2. No blank line follows it, because the
                // method returns right after.
                var pciIOsfHederPropertyName = "Pci Config Ver";
                builder.AppendLine($"{pciIOsfHederPropertyName}{2}:");
                SpaceAndUnderlines(pciIOsfHederPropertyName.Length + 2);
                ReadData<Evdaren.Data.Pci.Data.Ver2.IPciIOsfDataStructVer2>();
            }

            return new[]
            {
                new Tuple<string, StringBuilder>(header.HeaderDescriptor.RegionName, builder)
            };
        }

        /// <summary>
        /// One file for the debug buffer region. Fixed memory and SRAM settings come first, then
        /// per-interface buffer configs, then DRAM pointers when present. Last come optional clock,
        /// vector and config values, each printed only when not null, with blank lines between
        /// groups.
        /// </summary>
        private IEnumerable<Tuple<string, StringBuilder>> SaveDebugBufferFwRegionData(IDebugBufferFwRegionData bufferFwRegionData, EvdarenRegionHeader header)
        {
            var builder = new StringBuilder();

            builder.AppendLine(header.ToStringYoyoFormat());
            builder.AppendLine($"SpecialAddrType={bufferFwRegionData.SpecialDeviceMemoryData.SpecialAddrType}");
            builder.AppendLine($"BaseAddress=0x{bufferFwRegionData.SpecialDeviceMemoryData.BaseAddress:X8}");
            builder.AppendLine($"Size=0x{bufferFwRegionData.SpecialDeviceMemoryData.SizeInBytes:X8}");
            builder.AppendLine();
            builder.AppendLine($"sramBaseAddress=0x{bufferFwRegionData.SramBufferConfig.BaseAddress:X8}");
            builder.AppendLine($"sramSize=0x{bufferFwRegionData.SramBufferConfig.Size:X8}");
            builder.AppendLine($"sramWritePointer=0x{bufferFwRegionData.SramBufferConfig.WrPtr:X8}");
            builder.AppendLine($"sramWrapCount=0x{bufferFwRegionData.SramBufferWrpCnt:X8}");
            builder.AppendLine();

            var index = 0;

            // Interface buffer configs are numbered 0, 1, 2… by position, and each block ends with
            // a blank line.
            foreach (var dbgcIfBufferCfg in bufferFwRegionData.DbgcIfBufferCfgs)
            {
                builder.AppendLine($"dbgcIfBaseAddress[{index}]=0x{dbgcIfBufferCfg.BaseAddress:X8}");
                builder.AppendLine($"dbgcIfSize[{index}]=0x{dbgcIfBufferCfg.Size:X8}");
                builder.AppendLine($"dbgcIfWritePointer[{index}]=0x{dbgcIfBufferCfg.WrPtr:X8}");
                index++;
                builder.AppendLine();
            }

            // Reset so DRAM pointer entries are numbered from 0, however many interface configs
            // came before.
            index = 0;

            if(bufferFwRegionData.DramPtrs != null)
            {
                foreach (var dramPtr in bufferFwRegionData.DramPtrs)
                {
                    builder.AppendLine($"dbgcDramWritePointer[{index}]=0x{dramPtr.WrPtr:X8}");
                    builder.AppendLine($"dbgcDramWrapCount[{index}]=0x{dramPtr.WrpCnt:X8}");
                    index++;
                    builder.AppendLine();
                }
            }

            // Nullable values are printed only when present. When printed, the hex format applies
            // to the underlying value.
            if (bufferFwRegionData.AuxINcfType != null)
            {
                builder.AppendLine($"auxiNcf=0x{bufferFwRegionData.AuxINcfType:X4}");
            }

            if (bufferFwRegionData.AuxRNcfType != null)
            {
                builder.AppendLine($"auxrNcf=0x{bufferFwRegionData.AuxRNcfType:X4}");
            }

            builder.AppendLine();

            // A master clock without a slave prints a single "wrdmClk" line. Both together print
            // separate master and slave lines. A slave without a master prints nothing.
            if(bufferFwRegionData.WrdmClkMaster != null && bufferFwRegionData.WrdmClkSlave == null)
                builder.AppendLine($"wrdmClk=0x{bufferFwRegionData.WrdmClkMaster:X8}");

            if (bufferFwRegionData.WrdmClkMaster != null && bufferFwRegionData.WrdmClkSlave != null)
            {
                builder.AppendLine($"wrdmClkMaster=0x{bufferFwRegionData.WrdmClkMaster:X8}");
                builder.AppendLine($"wrdmClkSlave=0x{bufferFwRegionData.WrdmClkSlave:X8}");
            }

            // Same master/slave rule as the wrdm clock, applied to the Gp2 reference clock.
            if(bufferFwRegionData.WrdmGp2RefClkMaster !=null && bufferFwRegionData.WrdmGp2RefClkSlave == null)
                builder.AppendLine($"wrdmGp2RefClk=0x{bufferFwRegionData.WrdmGp2RefClkMaster:X8}");

            if (bufferFwRegionData.WrdmGp2RefClkMaster != null && bufferFwRegionData.WrdmGp2RefClkSlave != null)
            {
                builder.AppendLine($"wrdmGp2RefClkMaster=0x{bufferFwRegionData.WrdmGp2RefClkMaster:X8}");
                builder.AppendLine($"wrdmGp2RefClkSlave=0x{bufferFwRegionData.WrdmGp2RefClkSlave:X8}");
            }

            builder.AppendLine();

            // The SCU and DBGI clock values below are independent of each other. Each prints only
            // when present, and the groups are separated by blank lines even when a group prints
            // nothing.
            if(bufferFwRegionData.ScuRClk != null)
            builder.AppendLine($"scuRClk=0x{bufferFwRegionData.ScuRClk:X8}");

            if (bufferFwRegionData.ScuRGp2RefClk != null)
                builder.AppendLine($"scuRGp2RefClk=0x{bufferFwRegionData.ScuRGp2RefClk:X8}");

            builder.AppendLine();

            if (bufferFwRegionData.ScuRClkSlave != null)
                builder.AppendLine($"scuRClkSlave=0x{bufferFwRegionData.ScuRClkSlave:X8}");

            if (bufferFwRegionData.ScuRGp2RefClkSlave != null)
                builder.AppendLine($"scuRGp2RefClkSlave=0x{bufferFwRegionData.ScuRGp2RefClkSlave:X8}");

            builder.AppendLine();

            if (bufferFwRegionData.ScuIClk != null)
                builder.AppendLine($"scuIClk=0x{bufferFwRegionData.ScuIClk:X8}");

            if (bufferFwRegionData.ScuIGp2RefClk != null)
                builder.AppendLine($"scuIGp2RefClk=0x{bufferFwRegionData.ScuIGp2RefClk:X8}");

            builder.AppendLine();

            if (bufferFwRegionData.ScuIClkBt != null)
                builder.AppendLine($"scuIClkBt=0x{bufferFwRegionData.ScuIClkBt:X8}");

            if (bufferFwRegionData.ScuIGp2RefClkBt != null)
                builder.AppendLine($"scuIGp2RefClkBt=0x{bufferFwRegionData.ScuIGp2RefClkBt:X8}");

            builder.AppendLine();

            if (bufferFwRegionData.DbgiClk != null)
                builder.AppendLine($"dbgiClk=0x{bufferFwRegionData.DbgiClk:X8}");

            if (bufferFwRegionData.DbgiGp2RefClk != null)
                builder.AppendLine($"dbgiGp2RefClk=0x{bufferFwRegionData.DbgiGp2RefClk:X8}");

            builder.AppendLine();

            // The vector values use 4-digit hex, and the jacket config values use 2 or 4 digits,
            // unlike the 8-digit clock values.
            if (bufferFwRegionData.IriILsbVect0 != null)
                builder.AppendLine($"iriILsbVect0=0x{bufferFwRegionData.IriILsbVect0:X4}");

            if (bufferFwRegionData.IriIMsbVect1 != null)
                builder.AppendLine($"iriIMsbVect1=0x{bufferFwRegionData.IriIMsbVect1:X4}");

            if (bufferFwRegionData.IriRLsbVect0 != null)
                builder.AppendLine($"iriRLsbVect0=0x{bufferFwRegionData.IriRLsbVect0:X4}");

            if (bufferFwRegionData.IriRMsbVect1 != null)
                builder.AppendLine($"iriRMsbVect1=0x{bufferFwRegionData.IriRMsbVect1:X4}");

            if (bufferFwRegionData.JacketMdrngCfg != null)
                builder.AppendLine($"jacketMdrngCfg=0x{bufferFwRegionData.JacketMdrngCfg:X2}");

            if (bufferFwRegionData.JacketScuCfg != null)
                builder.AppendLine($"jacketScuCfg=0x{bufferFwRegionData.JacketScuCfg:X2}");

            if (bufferFwRegionData.JacketMfPcieCfgGrp16 != null)
                builder.AppendLine($"jacketMfPcieCfgGrp16=0x{bufferFwRegionData.JacketMfPcieCfgGrp16:X4}");

            if (bufferFwRegionData.JacketMfPcieCfgGrp17 != null)
                builder.AppendLine($"jacketMfPcieCfgGrp17=0x{bufferFwRegionData.JacketMfPcieCfgGrp17:X4}");

            if (bufferFwRegionData.JacketMfPcieCfgGrp18 != null)
                builder.AppendLine($"jacketMfPcieCfgGrp18=0x{bufferFwRegionData.JacketMfPcieCfgGrp18:X4}");

            if (bufferFwRegionData.JacketMfPcieCfgGrp19 != null)
                builder.AppendLine($"jacketMfPcieCfgGrp19=0x{bufferFwRegionData.JacketMfPcieCfgGrp19:X4}");

            if (bufferFwRegionData.JacketMfPcieCfgGrp20 != null)
                builder.AppendLine($"jacketMfPcieCfgGrp20=0x{bufferFwRegionData.JacketMfPcieCfgGrp20:X4}");

            if (bufferFwRegionData.JacketMfPcieCfgGrp21 != null)
                builder.AppendLine($"jacketMfPcieCfgGrp21=0x{bufferFwRegionData.JacketMfPcieCfgGrp21:X4}");

            if (bufferFwRegionData.JacketMfPcieCfgGrp22 != null)
                builder.AppendLine($"jacketMfPcieCfgGrp22=0x{bufferFwRegionData.JacketMfPcieCfgGrp22:X4}");

            // Buffer size and location each get their own blank line before them, only when
            // present.
            if (bufferFwRegionData.DebugBufferSize != null)
            {
                builder.AppendLine();
                builder.AppendLine($"debugBufferSize=0x{bufferFwRegionData.DebugBufferSize:X8}");
            }

            if (bufferFwRegionData.DbgBuffLocation != null)
            {
                builder.AppendLine();
                builder.AppendLine($"debugBufferLocation=0x{bufferFwRegionData.DbgBuffLocation:X8}");
            }

            // Final blank line closes the file text before it is returned under the region name.
            builder.AppendLine();

            return new[]
            {
                new Tuple<string, StringBuilder>(header.HeaderDescriptor.RegionName, builder)
            };
        }
    }
}
