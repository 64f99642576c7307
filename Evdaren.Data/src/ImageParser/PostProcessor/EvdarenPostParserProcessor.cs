/*
 * After image parsing, three passes run in sequence over the list of dump entries. The first
 * rewrites debug-monitor region headers from the write pointers and FIFO base addresses held by
 * the first debug-buffer region. The second copies that region's buffer location into the first
 * software-info entry as its monitor mode. The third swaps parsed TX and RX FIFO entries for those
 * held by the injected FIFO container. The first two passes change entries in place, while the
 * third may build a new list and hand it back through the ref parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evdaren.Data.Dbg;
using Evdaren.Data.DbgBuffer;
using Evdaren.Data.Fifo;
using Evdaren.Data.Fifo.Container;
using Evdaren.Data.Formatter.File.Dump.Data;
using Evdaren.Data.Region;
using Evdaren.Data.Software;
using Evdaren.Data.Tlv.Types.Enum;

namespace Evdaren.Data.ImageParser.PostProcessor
{
    internal class EvdarenPostParserProcessor : IEvdarenPostParserProcessor
    {
        #region Member Variables

        /// <summary>
        /// Supplies the replacement TX and RX FIFO entries; it is queried only by
        /// ReArrangeFifoData.
        /// </summary>
        private readonly IFiFoFromSpecialRegionContainer m_FifoDataContainer;

        #endregion

        internal static IEvdarenPostParserProcessor GetEvdarenPostParserProcessor(IFiFoFromSpecialRegionContainer fifoDataContainer) => new EvdarenPostParserProcessor(fifoDataContainer);

        internal EvdarenPostParserProcessor(IFiFoFromSpecialRegionContainer fifoDataContainer)
        {
            m_FifoDataContainer = fifoDataContainer;
        }

        /// <summary>
        /// Rearranges the parsed dump data
        /// </summary>
        /// <param name="evdarenDumpDatas">List of IEvdarenDumpData</param>
        public void PostProcessEvdarenData(ref List<YoyoDumpData<IFwRegionData>> evdarenDumpDatas)
        {
            // Only the first debug-buffer region is used; when there is none this is null, and the
            // first two passes then return without changes.
            var bufferRegion = evdarenDumpDatas.Where(evdarenDumpData => evdarenDumpData.Data is IDebugBufferFwRegionData)
                .Select(evdarenDumpData => evdarenDumpData.Data as IDebugBufferFwRegionData).FirstOrDefault();
            ReArrangeBufferAllocationData(bufferRegion, evdarenDumpDatas);
            ReArrangeBufferLocationData(bufferRegion, evdarenDumpDatas);
            ReArrangeFifoData(ref evdarenDumpDatas);
        }

        #region Private methods

        private void ReArrangeBufferAllocationData(IDebugBufferFwRegionData debugBufferFwRegionData, IEnumerable<YoyoDumpData<IFwRegionData>> evdarenDumpDatas)
        {
            if (debugBufferFwRegionData == null)
            {
                return;
            }

            var monitorRegions = evdarenDumpDatas.Where(evdarenDumpData => evdarenDumpData.Data is DbgmFwRegionData);
            if (!monitorRegions.Any())
            {
                return;
            }

            // Sorting by allocation id fixes the order in which regions advance monitorDataIdx, so
            // it decides which pointer slot each Fake-id region receives.
            monitorRegions = monitorRegions.OrderBy(debugMonitorData => ((IDbgmFwRegionData)debugMonitorData.Data).HeaderData.AllocationId);

            // Without DRAM pointers there is nothing to rebuild headers from, so every monitor
            // region keeps its parsed header.
            var dramPtrs = debugBufferFwRegionData.DramPtrs?.ToList();
            if (dramPtrs == null)
            {
                return;
            }

            var dbgcInternalFifos = debugBufferFwRegionData.DbgcIfBufferCfgs.ToList();

            // Counts pointer slots taken so far. Each DBGC case increments it, so a later Fake
            // region takes the next slot: after DBGC1 and DBGC2 it is 2, and the Fake region reads
            // dramPtrs[2].
            var monitorDataIdx = 0;
            foreach (var debugMonitorData in monitorRegions)
            {
                var dbgmFwRegionData = (DbgmFwRegionData)debugMonitorData.Data;
                DbgmHeaderData header = null;
                var allocationId = (AllocationIds)dbgmFwRegionData.HeaderData.AllocationId;
                switch (allocationId)
                {
                    case AllocationIds.FwTlvDebugAllocationIdDbgc1:
                    case AllocationIds.FwTlvDebugAllocationIdDbgc2:
                    case AllocationIds.FwTlvDebugAllocationIdDbgc3:
                    {
                        // Only dbgc module will provide ptrs pointing to further dbg_buffer regions
                        // i.e DBGC_WRPTR1, DBGC_WRPTR2
                        // Note: These are allocation ids of the different static dbg_buffers present in memory
                        // Note: We are assuming that the allocation ids are in sequence

                        var macroIndex = dbgmFwRegionData.HeaderData.AllocationId - 1;
                        // An allocation id maps to the slot one below it, so an id of 2 reads
                        // dramPtrs[1] and dbgcInternalFifos[1].
                        header = GetDbgmHeaderData(macroIndex);
                        monitorDataIdx++;
                        debugMonitorData.RegionHeader.RegionSubType = (int)allocationId;
                        break;
                    }
                    case AllocationIds.FwTlvDebugAllocationIdDbgc4:
                    {
                        // A region of type 2 with an SRAM config takes its header from the SRAM
                        // write pointer, base address and wrap count, keeps its range size and
                        // zeroes the fragment fields, and consumes no pointer slot.
                        if (debugMonitorData.RegionHeader.RegionType == 2 && debugBufferFwRegionData.SramBufferConfig != null)
                        {
                            header = new DbgmHeaderData(
                                                          (int)debugBufferFwRegionData.SramBufferConfig.WrPtr,
                                                          (int)debugBufferFwRegionData.SramBufferConfig.BaseAddress,
                                                          (int)debugBufferFwRegionData.SramBufferWrpCnt,
                                                          dbgmFwRegionData.HeaderData.RangeSize, 0, 0, 1)
                            { AllocationId = dbgmFwRegionData.HeaderData.AllocationId };
                        }
                        else
                        {
                            var macroIndex = dbgmFwRegionData.HeaderData.AllocationId - 1;
                            header = GetDbgmHeaderData(macroIndex);
                            monitorDataIdx++;
                        }
                        debugMonitorData.RegionHeader.RegionSubType = (int)allocationId;
                        break;
                    }
                    case AllocationIds.FwTlvDebugAllocationIdFake:
                    {
                        // When the pointer slots are used up, header stays null, so the region
                        // keeps its parsed header and its subtype is left as is.
                        if (monitorDataIdx >= dramPtrs.Count)
                        {
                            break;
                        }
                        header = GetDbgmHeaderData(monitorDataIdx++);
                        break;
                    }
                    default:
                        // Any other allocation id skips both the header replacement and the
                        // subtype change.
                        continue;
                }

                if (header != null)
                {
                    dbgmFwRegionData.HeaderData = header;
                }

                // The local function reads dramPtrs, dbgcInternalFifos and the current
                // dbgmFwRegionData, so it needs both lists to line up by index. It also writes the
                // outer header variable.
                DbgmHeaderData GetDbgmHeaderData(int i)
                {
                    var ptr = dramPtrs[i];
                    // A zero write pointer returns the existing header unchanged, which makes the
                    // later assignment a no-op.
                    if (ptr.WrPtr == 0)
                    {
                        return dbgmFwRegionData.HeaderData;
                    }

                    var dbgcInternalFifo = dbgcInternalFifos[i];
                    // Uses the pointer's write pointer and wrap count with the matching FIFO's
                    // base address, and keeps the region's buffer size and fragment position. The
                    // casts narrow each value to int.
                    header = new DbgmHeaderData(
                                                 (int)ptr.WrPtr,
                                                 (int)dbgcInternalFifo.BaseAddress,
                                                 (int)ptr.WrpCnt,
                                                 dbgmFwRegionData.HeaderData.BufferSize,
                                                 dbgmFwRegionData.HeaderData.CurrentFragment,
                                                 dbgmFwRegionData.HeaderData.CurrentFragmentOffset, 1)
                    { AllocationId = dbgmFwRegionData.HeaderData.AllocationId };

                    return header;
                }
            }
        }

        private void ReArrangeBufferLocationData(IDebugBufferFwRegionData debugBufferFwRegionData, IEnumerable<YoyoDumpData<IFwRegionData>> evdarenDumpDatas)
        {
            if (debugBufferFwRegionData == null)
            {
                return;
            }

            // Without a stored location the software info keeps its current monitor mode.
            if (!debugBufferFwRegionData.DbgBuffLocation.HasValue)
            {
                return;
            }

            var swRegionDumpData = evdarenDumpDatas.Where(data => data.Data is IEvdarenDumpSwInfo)
                .Select(data => data.Data as IEvdarenDumpSwInfo).FirstOrDefault();
            if (swRegionDumpData != null)
            {
                // The value passes through int, so the two enums are matched by their numeric
                // values.
                swRegionDumpData.DebugMonitorMode =
                    (DebugBufferLocation)(int)debugBufferFwRegionData.DbgBuffLocation.Value;
            }
        }

        private void ReArrangeFifoData(ref List<YoyoDumpData<IFwRegionData>> evdarenDumpDatas)
        {
            // TX entries are replaced only when a TX FIFO config region exists and the container
            // returns at least one entry.
            var firstOrDefault = evdarenDumpDatas.FirstOrDefault(data => data.Data is IFwTxFifoConfigRegion);
            if (firstOrDefault != null)
            {
                var txFifoes = m_FifoDataContainer.GetTxFifoRegionData();
                if (txFifoes.Any())
                {
                    // Building a new list and assigning it through ref leaves the caller's
                    // original list untouched. Every parsed TX FIFO entry is dropped, and the
                    // container's entries go to the end of the list.
                    evdarenDumpDatas = evdarenDumpDatas.Where(data => !(data.Data is IFwTxFifoRegionData)).ToList();
                    evdarenDumpDatas.AddRange(txFifoes);
                }
            }

            // The RX pass works like the TX pass and runs on the list that pass may already have
            // replaced.
            if (evdarenDumpDatas.FirstOrDefault(data => data.Data is IFwRxFifoConfigRegion) != null)
            {
                var rxFifoes = m_FifoDataContainer.GetRxFifoRegionData();
                if (rxFifoes.Any())
                {
                    evdarenDumpDatas = evdarenDumpDatas.Where(data => !(data.Data is IFwRxFifoRegionData)).ToList();
                    evdarenDumpDatas.AddRange(rxFifoes);
                }
            }
        }

        #endregion
    }
}
