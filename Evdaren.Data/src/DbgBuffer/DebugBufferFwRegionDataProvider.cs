/*
 * Converts a firmware debug-buffer region between raw bytes and a structured configuration object,
 * in both directions. GetDebugBufferFwRegionData walks the byte array with one running offset:
 * first a fixed SRAM block, then a table of interface buffer configurations whose count depends on
 * StructVersion, then DRAM write pointers, then a tail of clock, vector and size fields whose
 * presence and order also depend on StructVersion. GetDebugBufferFwTlvData goes the other way. It
 * writes header values from SpecialDeviceMemoryData, then the same blocks in the same order,
 * emitting each optional group only when its nullable values are set. The class holds no state,
 * and the serializer relies on the parser having left null every field its version does not carry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Evdaren.Data.Memory.Special;

namespace Evdaren.Data.DbgBuffer
{
    /// <summary>
    /// Has no fields, so one instance can serve any number of calls.
    /// </summary>
    public class DebugBufferFwRegionDataProvider : IDebugBufferFwRegionDataProvider
    {
        /// <summary>
        /// Code outside this assembly gets an instance only through this factory, because the
        /// constructor is internal.
        /// </summary>
        public static IDebugBufferFwRegionDataProvider CreateNew()
        {
            return new DebugBufferFwRegionDataProvider();
        }

        internal DebugBufferFwRegionDataProvider()
        {
        }

        /// <summary>
        /// Parses the region bytes into a DebugBufferConfig. The result always carries
        /// specialDeviceMemoryData, and everything else is filled only as far as the checks below
        /// allow, so callers must expect unset parts. Multi-byte values are read with BitConverter
        /// and so use the machine's byte order. A read that runs past the end of the array throws
        /// instead of returning a partial result.
        /// </summary>
        public IDebugBufferFwRegionData GetDebugBufferFwRegionData(SpecialDeviceMemoryData specialDeviceMemoryData, IEnumerable<byte> data)
        {
            var res = new DebugBufferConfig { SpecialDeviceMemoryData = specialDeviceMemoryData };

            // The array is materialized once, so the input is enumerated a single time and fields
            // can be read at byte offsets.
            var allData = data.ToArray();

            // On a length mismatch no field is parsed, and the config comes back with only
            // SpecialDeviceMemoryData set. An empty input whose SizeInBytes is zero passes this
            // check and then throws on the first read at offset 0.
            if (specialDeviceMemoryData.SizeInBytes != allData.Length)
            {
                return res;
            }

            // The first 16 bytes form a fixed SRAM block: base address at offset 0, size at 4,
            // write pointer at 8, and the wrap count at 12 on the next statement.
            res.SramBufferConfig = new DebugBufferAddressAndPtr
            {
                BaseAddress = BitConverter.ToUInt32(allData, 0),
                Size = BitConverter.ToUInt32(allData, 4),
                WrPtr = BitConverter.ToUInt32(allData, 8),
            };
            res.SramBufferWrpCnt = BitConverter.ToUInt32(allData, 12);

            var buffersCfgs = new List<DebugBufferAddressAndPtr>();
            res.DbgcIfBufferCfgs = buffersCfgs;
            // buffersData starts after the 16-byte SRAM block, so every offset j below is relative
            // to byte 16 of the region.
            var buffersData = allData.Skip(16).ToArray();
            // The buffer count depends on the version band. Versions up to 10 (including 0) use
            // QuasarDbgcNum, 11 to 100 use SolarMagnetarDbgcNum, and above 100 use BlazarDbgcNum;
            // version 52, for example, takes the middle band. The same count sizes both the
            // configuration table and the DRAM pointer table.
            var dbgcSize = DbgBufferDefs.QuasarDbgcNum;
            if (specialDeviceMemoryData.StructVersion > 10 && specialDeviceMemoryData.StructVersion <= 100)
            {
                dbgcSize = DbgBufferDefs.SolarMagnetarDbgcNum;
            }
            else if (specialDeviceMemoryData.StructVersion > 100)
            {
                dbgcSize = DbgBufferDefs.BlazarDbgcNum;
            }
            // Running read offset into buffersData, shared by the loop below, FillDramPtrs and
            // every switch case. Each read advances it by the width just consumed, so the order of
            // the reads defines the layout.
            var j = 0;

            // Captures j and res. It reads dbgcSize pairs of write pointer and wrap count, 8 bytes
            // per pair, from the current j and leaves j just past them. It must therefore run
            // before any version-specific tail field is read.
            void FillDramPtrs()
            {
                var dramPtrs = new List<DebugBufferPtr>();
                res.DramPtrs = dramPtrs;

                for (var i = 0; i < dbgcSize; i++)
                {
                    dramPtrs.Add(new DebugBufferPtr
                    {
                        WrPtr = BitConverter.ToUInt32(buffersData, j),
                        WrpCnt = BitConverter.ToUInt32(buffersData, j + 4),
                    });
                    j = j + 8;
                }
            }

            // Reads dbgcSize configuration records of 12 bytes each. With N buffers, j ends at
            // 12N; for example, 4 buffers leave j at 48.
            for (var i = 0; i < dbgcSize; i++)
            {
                buffersCfgs.Add(new DebugBufferAddressAndPtr
                {
                    BaseAddress = BitConverter.ToUInt32(buffersData, j),
                    Size = BitConverter.ToUInt32(buffersData, j + 4),
                    WrPtr = BitConverter.ToUInt32(buffersData, j + 8),
                });
                j = j + 12;
            }
            // Stops before the DRAM pointers and the tail when fewer bytes remain than dbgcSize
            // marshaled DebugBufferPtr records. The result then has the configuration table but
            // DramPtrs unset. Versions 51 and 101, which read no DRAM pointers, still go through
            // this check.
            if (buffersData.Length - j < dbgcSize * Marshal.SizeOf<DebugBufferPtr>())
            {
                return res;
            }

            // Dispatches on StructVersion. Even versions within a band add DRAM pointers and a
            // band-specific tail, 51 and 101 read just two clock values, and every other value
            // falls to default. Inside a band, later versions widen the tail through >= checks.
            switch (specialDeviceMemoryData.StructVersion)
            {
                // Versions 2, 4, 6, 8 and 10 read only the DRAM pointers. Version 4 also reads a
                // trailing location at j, without advancing j, since nothing follows it.
                case ushort version when version >= 1 && version <= 10 && specialDeviceMemoryData.StructVersion % 2 == 0:
                    FillDramPtrs();

                    if (specialDeviceMemoryData.StructVersion == 4)
                    {
                        res.DbgBuffLocation = BitConverter.ToUInt32(buffersData, j);
                    }
                    break;
                // Even versions 12 to 50. The version 18 tail, in order, is: two 16-bit aux types
                // (4 bytes); four 32-bit clocks and four 16-bit vectors (24 bytes, from version
                // 14); DebugBufferSize (4 bytes, from 18); then DbgBuffLocation (from 16). Version
                // 12 stops after the aux types.
                case ushort version when version >= 11 && version <= 50 && specialDeviceMemoryData.StructVersion % 2 == 0:
                    FillDramPtrs();
                    
                    res.AuxINcfType = BitConverter.ToUInt16(buffersData, j);
                    j = j + 2;
                    res.AuxRNcfType = BitConverter.ToUInt16(buffersData, j);
                    j = j + 2;

                    if (specialDeviceMemoryData.StructVersion >= 14)
                    {
                        res.ScuIClk = BitConverter.ToUInt32(buffersData, j);
                        j = j + 4;
                        res.ScuIGp2RefClk = BitConverter.ToUInt32(buffersData, j);
                        j = j + 4;
                        res.ScuIClkBt = BitConverter.ToUInt32(buffersData, j);
                        j = j + 4;
                        res.ScuIGp2RefClkBt = BitConverter.ToUInt32(buffersData, j);
                        j = j + 4;
                        res.IriILsbVect0 = BitConverter.ToUInt16(buffersData, j);
                        j = j + 2;
                        res.IriIMsbVect1 = BitConverter.ToUInt16(buffersData, j);
                        j = j + 2;
                        res.IriRLsbVect0 = BitConverter.ToUInt16(buffersData, j);
                        j = j + 2;
                        res.IriRMsbVect1 = BitConverter.ToUInt16(buffersData, j);
                        j = j + 2;
                    }
                    // Size is read before location, so for version 16 the location sits at the
                    // offset where version 18 keeps the size; keeping this order lets both layouts
                    // decode.
                    if (specialDeviceMemoryData.StructVersion >= 18)
                    {
                        res.DebugBufferSize = BitConverter.ToUInt32(buffersData, j);
                        j = j + 4;
                    }
                    if (specialDeviceMemoryData.StructVersion >= 16)
                    {
                        res.DbgBuffLocation = BitConverter.ToUInt32(buffersData, j);
                    }
                    break;
                // Version 51 reads two clocks straight after the configuration table, with no DRAM
                // pointers and no aux types, so DramPtrs stays unset.
                case 51:
                    res.ScuIClk = BitConverter.ToUInt32(buffersData, j);
                    j = j + 4;
                    res.ScuIGp2RefClk = BitConverter.ToUInt32(buffersData, j);
                    break;
                // Even versions 52 to 100: DRAM pointers, two aux types, then eight 32-bit clocks
                // (32 bytes) with no slave variants.
                case ushort version when version >= 52 && version <= 100 && specialDeviceMemoryData.StructVersion % 2 == 0:
                    FillDramPtrs();

                    res.AuxINcfType = BitConverter.ToUInt16(buffersData, j);
                    j = j + 2;
                    res.AuxRNcfType = BitConverter.ToUInt16(buffersData, j);
                    j = j + 2;

                    res.WrdmClkMaster =  BitConverter.ToUInt32(buffersData, j);
                    j = j + 4;
                    res.WrdmGp2RefClkMaster =   BitConverter.ToUInt32(buffersData, j);
                    j = j + 4;
                   
                    res.ScuRClk = BitConverter.ToUInt32(buffersData, j);
                    j = j + 4;
                    res.ScuRGp2RefClk = BitConverter.ToUInt32(buffersData, j);
                    j = j + 4;
                    res.ScuIClk = BitConverter.ToUInt32(buffersData, j);
                    j = j + 4;
                    res.ScuIGp2RefClk = BitConverter.ToUInt32(buffersData, j);
                    j = j + 4;
                    res.ScuIClkBt = BitConverter.ToUInt32(buffersData, j);
                    j = j + 4;
                    res.ScuIGp2RefClkBt = BitConverter.ToUInt32(buffersData, j);
                    j = j + 4;
                   
                    // The vector block is optional here and is read only if at least one byte
                    // remains after the clocks. Inside it, size is read from version 56 and
                    // location from 54, size first.
                    if (buffersData.Length > j)
                    {
                        res.IriILsbVect0 = BitConverter.ToUInt16(buffersData, j);
                        j = j + 2;
                        res.IriIMsbVect1 = BitConverter.ToUInt16(buffersData, j);
                        j = j + 2;
                        res.IriRLsbVect0 = BitConverter.ToUInt16(buffersData, j);
                        j = j + 2;
                        res.IriRMsbVect1 = BitConverter.ToUInt16(buffersData, j);
                        j = j + 2;

                        if (specialDeviceMemoryData.StructVersion >= 56)
                        {
                            res.DebugBufferSize = BitConverter.ToUInt32(buffersData, j);
                            j = j + 4;
                        }
                        if (specialDeviceMemoryData.StructVersion >= 54)
                        {
                            res.DbgBuffLocation = BitConverter.ToUInt32(buffersData, j);
                        }
                    }
                    break;
                // Version 101 has the same two-clock layout as 51, read directly after the
                // configuration table.
                case 101:
                    res.ScuIClk = BitConverter.ToUInt32(buffersData, j);
                    j = j + 4;
                    res.ScuIGp2RefClk = BitConverter.ToUInt32(buffersData, j);
                    break;
                // Even versions 102 to 150 follow the previous band, with changes. From 104, each
                // Wrdm master clock is followed by its slave counterpart, and the R clocks gain a
                // slave pair. The vector block is mandatory.
                case ushort version when version >= 102 && version <= 150 && specialDeviceMemoryData.StructVersion % 2 == 0:
                    FillDramPtrs();

                    res.AuxINcfType = BitConverter.ToUInt16(buffersData, j);
                    j = j + 2;
                    res.AuxRNcfType = BitConverter.ToUInt16(buffersData, j);
                    j = j + 2;

                    res.WrdmClkMaster = BitConverter.ToUInt32(buffersData, j);
                    j = j + 4;
                    if (specialDeviceMemoryData.StructVersion >= 104)
                    {
                        res.WrdmClkSlave = BitConverter.ToUInt32(buffersData, j);
                        j = j + 4;
                    }
                    res.WrdmGp2RefClkMaster = BitConverter.ToUInt32(buffersData, j);
                    j = j + 4;
                    if (specialDeviceMemoryData.StructVersion >= 104)
                    {
                        res.WrdmGp2RefClkSlave = BitConverter.ToUInt32(buffersData, j);
                        j = j + 4;
                    }
                    res.ScuRClk = BitConverter.ToUInt32(buffersData, j);
                    j = j + 4;
                    res.ScuRGp2RefClk = BitConverter.ToUInt32(buffersData, j);
                    j = j + 4;
                    if (specialDeviceMemoryData.StructVersion >= 104)
                    {
                        res.ScuRClkSlave = BitConverter.ToUInt32(buffersData, j);
                        j = j + 4;
                        res.ScuRGp2RefClkSlave = BitConverter.ToUInt32(buffersData, j);
                        j = j + 4;
                    }
                    res.ScuIClk = BitConverter.ToUInt32(buffersData, j);
                    j = j + 4;
                    res.ScuIGp2RefClk = BitConverter.ToUInt32(buffersData, j);
                    j = j + 4;
                    res.ScuIClkBt = BitConverter.ToUInt32(buffersData, j);
                    j = j + 4;
                    res.ScuIGp2RefClkBt = BitConverter.ToUInt32(buffersData, j);
                    j = j + 4;

                    res.IriILsbVect0 = BitConverter.ToUInt16(buffersData, j);
                    j = j + 2;
                    res.IriIMsbVect1 = BitConverter.ToUInt16(buffersData, j);
                    j = j + 2;
                    res.IriRLsbVect0 = BitConverter.ToUInt16(buffersData, j);
                    j = j + 2;
                    res.IriRMsbVect1 = BitConverter.ToUInt16(buffersData, j);
                    j = j + 2;

                    // The 16-byte jacket block (two single bytes and seven 16-bit groups) is read
                    // only when more than four bytes remain after the vectors. Otherwise j stays
                    // put, and the remaining bytes are read as the fields below.
                    if (buffersData.Length > j + 4)
                    {
                        res.JacketMdrngCfg = buffersData[j];
                        j = j + 1;
                        res.JacketScuCfg = buffersData[j];
                        j = j + 1;
                        res.JacketMfPcieCfgGrp16 = BitConverter.ToUInt16(buffersData, j);
                        j = j + 2;
                        res.JacketMfPcieCfgGrp17 = BitConverter.ToUInt16(buffersData, j);
                        j = j + 2;
                        res.JacketMfPcieCfgGrp18 = BitConverter.ToUInt16(buffersData, j);
                        j = j + 2;
                        res.JacketMfPcieCfgGrp19 = BitConverter.ToUInt16(buffersData, j);
                        j = j + 2;
                        res.JacketMfPcieCfgGrp20 = BitConverter.ToUInt16(buffersData, j);
                        j = j + 2;
                        res.JacketMfPcieCfgGrp21 = BitConverter.ToUInt16(buffersData, j);
                        j = j + 2;
                        res.JacketMfPcieCfgGrp22 = BitConverter.ToUInt16(buffersData, j);
                        j = j + 2;
                    }

                    if (specialDeviceMemoryData.StructVersion >= 106)
                    {
                        res.DebugBufferSize = BitConverter.ToUInt32(buffersData, j);
                        j = j + 4;
                    }
                    // In this band the location is read unconditionally, at whatever offset the
                    // optional blocks left j.
                    res.DbgBuffLocation = BitConverter.ToUInt32(buffersData, j);
                    break;
                // Even versions 152 to 200: every field is unconditional, including both slave
                // sets and the Dbgi clock pair, which no earlier band reads. After the DRAM
                // pointers come 4 bytes of aux types, 56 of clocks, 8 of vectors, 16 of jacket,
                // and 8 of size and location, 92 bytes in all.
                case ushort version when version >= 152 && version <= 200 && specialDeviceMemoryData.StructVersion % 2 == 0:
                    FillDramPtrs();

                    res.AuxINcfType = BitConverter.ToUInt16(buffersData, j);
                    j = j + 2;
                    res.AuxRNcfType = BitConverter.ToUInt16(buffersData, j);
                    j = j + 2;

                    res.WrdmClkMaster = BitConverter.ToUInt32(buffersData, j);
                    j = j + 4;
                    res.WrdmClkSlave = BitConverter.ToUInt32(buffersData, j);
                    j = j + 4;
                   
                    res.WrdmGp2RefClkMaster = BitConverter.ToUInt32(buffersData, j);
                    j = j + 4;
                    res.WrdmGp2RefClkSlave = BitConverter.ToUInt32(buffersData, j);
                    j = j + 4;
                   
                    res.ScuRClk = BitConverter.ToUInt32(buffersData, j);
                    j = j + 4;
                    res.ScuRGp2RefClk = BitConverter.ToUInt32(buffersData, j);
                    j = j + 4;
                    res.ScuRClkSlave = BitConverter.ToUInt32(buffersData, j);
                    j = j + 4;
                    res.ScuRGp2RefClkSlave = BitConverter.ToUInt32(buffersData, j);
                    j = j + 4;
                    res.ScuIClk = BitConverter.ToUInt32(buffersData, j);
                    j = j + 4;
                    res.ScuIGp2RefClk = BitConverter.ToUInt32(buffersData, j);
                    j = j + 4;
                    
                    res.ScuIClkBt = BitConverter.ToUInt32(buffersData, j);
                    j = j + 4;
                    res.ScuIGp2RefClkBt = BitConverter.ToUInt32(buffersData, j);
                    j = j + 4;
                    
                    res.DbgiClk = BitConverter.ToUInt32(buffersData, j);
                    j = j + 4;
                    res.DbgiGp2RefClk = BitConverter.ToUInt32(buffersData, j);
                    j = j + 4;

                    res.IriILsbVect0 = BitConverter.ToUInt16(buffersData, j);
                    j = j + 2;
                    res.IriIMsbVect1 = BitConverter.ToUInt16(buffersData, j);
                    j = j + 2;
                    res.IriRLsbVect0 = BitConverter.ToUInt16(buffersData, j);
                    j = j + 2;
                    res.IriRMsbVect1 = BitConverter.ToUInt16(buffersData, j);
                    j = j + 2;

                    res.JacketMdrngCfg = buffersData[j];
                    j = j + 1;
                    res.JacketScuCfg = buffersData[j];
                    j = j + 1;
                    res.JacketMfPcieCfgGrp16 = BitConverter.ToUInt16(buffersData, j);
                    j = j + 2;
                    res.JacketMfPcieCfgGrp17 = BitConverter.ToUInt16(buffersData, j);
                    j = j + 2;
                    res.JacketMfPcieCfgGrp18 = BitConverter.ToUInt16(buffersData, j);
                    j = j + 2;
                    res.JacketMfPcieCfgGrp19 = BitConverter.ToUInt16(buffersData, j);
                    j = j + 2;
                    res.JacketMfPcieCfgGrp20 = BitConverter.ToUInt16(buffersData, j);
                    j = j + 2;
                    res.JacketMfPcieCfgGrp21 = BitConverter.ToUInt16(buffersData, j);
                    j = j + 2;
                    res.JacketMfPcieCfgGrp22 = BitConverter.ToUInt16(buffersData, j);
                    j = j + 2;

                    res.DebugBufferSize = BitConverter.ToUInt32(buffersData, j);
                    j = j + 4;
                    res.DbgBuffLocation = BitConverter.ToUInt32(buffersData, j);
                    break;
                // Any other version (odd values besides 51 and 101, 0, and values above 200) gets
                // only the DRAM pointers.
                default:
                    FillDramPtrs();
                    
                    break;
            }

            return res;
        }

        /// <summary>
        /// Writes a config back to bytes. It starts with five header values from
        /// SpecialDeviceMemoryData, each at the width of its own type, followed by the SRAM block,
        /// the configuration table, the DRAM pointers and a version-dependent tail, in the parser's
        /// order. The header has no counterpart in the parser's input, which starts at the SRAM
        /// block.
        /// </summary>
        public IEnumerable<byte> GetDebugBufferFwTlvData(IDebugBufferFwRegionData bufferFwRegionData)
        {
            var res = new List<byte>();

            res.AddRange(BitConverter.GetBytes(bufferFwRegionData.SpecialDeviceMemoryData.SpecialAddrType));
            res.AddRange(BitConverter.GetBytes(bufferFwRegionData.SpecialDeviceMemoryData.StructVersion));
            res.AddRange(BitConverter.GetBytes(bufferFwRegionData.SpecialDeviceMemoryData.BaseAddress));
            res.AddRange(BitConverter.GetBytes(bufferFwRegionData.SpecialDeviceMemoryData.SizeInBytes));
            res.AddRange(BitConverter.GetBytes(bufferFwRegionData.SpecialDeviceMemoryData.AddressOffset));

            res.AddRange(BitConverter.GetBytes(bufferFwRegionData.SramBufferConfig.BaseAddress));
            res.AddRange(BitConverter.GetBytes(bufferFwRegionData.SramBufferConfig.Size));
            res.AddRange(BitConverter.GetBytes(bufferFwRegionData.SramBufferConfig.WrPtr));
            res.AddRange(BitConverter.GetBytes(bufferFwRegionData.SramBufferWrpCnt));

            // Writes one record per configuration entry (base, size, write pointer) with no count
            // prefix, because the parser recovers the count from the version band.
            foreach (var i in bufferFwRegionData.DbgcIfBufferCfgs)
            {
                res.AddRange(BitConverter.GetBytes(i.BaseAddress));
                res.AddRange(BitConverter.GetBytes(i.Size));
                res.AddRange(BitConverter.GetBytes(i.WrPtr));
            }

            // DramPtrs is null when parsing stopped early or the version reads none, such as 51
            // and 101; such results add no pointer bytes.
            if (bufferFwRegionData.DramPtrs != null && bufferFwRegionData.DramPtrs.Any())
            {
                foreach (var i in bufferFwRegionData.DramPtrs)
                {
                    res.AddRange(BitConverter.GetBytes(i.WrPtr));
                    res.AddRange(BitConverter.GetBytes(i.WrpCnt));
                }
            }

            // Tail selection names versions explicitly. Any version not listed here, such as 2, 20
            // or 108, emits nothing after the DRAM pointers.
            if (bufferFwRegionData.SpecialDeviceMemoryData.StructVersion == 4)
            {
                if (bufferFwRegionData.DbgBuffLocation.HasValue)
                {
                    res.AddRange(BitConverter.GetBytes(bufferFwRegionData.DbgBuffLocation.Value));
                }
            }
            else if (bufferFwRegionData.SpecialDeviceMemoryData.StructVersion == 12 || bufferFwRegionData.SpecialDeviceMemoryData.StructVersion == 14 ||
                     bufferFwRegionData.SpecialDeviceMemoryData.StructVersion == 16 || bufferFwRegionData.SpecialDeviceMemoryData.StructVersion == 18)
            {
                if (bufferFwRegionData.AuxINcfType.HasValue && bufferFwRegionData.AuxRNcfType.HasValue)
                {
                    res.AddRange(BitConverter.GetBytes(bufferFwRegionData.AuxINcfType.Value));
                    res.AddRange(BitConverter.GetBytes(bufferFwRegionData.AuxRNcfType.Value));

                    if (bufferFwRegionData.ScuIClk.HasValue && bufferFwRegionData.ScuIGp2RefClk.HasValue &&
                        bufferFwRegionData.ScuIClkBt.HasValue && bufferFwRegionData.ScuIGp2RefClkBt.HasValue &&
                        bufferFwRegionData.IriILsbVect0.HasValue && bufferFwRegionData.IriIMsbVect1.HasValue &&
                        bufferFwRegionData.IriRLsbVect0.HasValue && bufferFwRegionData.IriRMsbVect1.HasValue)
                    {
                        res.AddRange(BitConverter.GetBytes(bufferFwRegionData.ScuIClk.Value));
                        res.AddRange(BitConverter.GetBytes(bufferFwRegionData.ScuIGp2RefClk.Value));
                        res.AddRange(BitConverter.GetBytes(bufferFwRegionData.ScuIClkBt.Value));
                        res.AddRange(BitConverter.GetBytes(bufferFwRegionData.ScuIGp2RefClkBt.Value));
                        res.AddRange(BitConverter.GetBytes(bufferFwRegionData.IriILsbVect0.Value));
                        res.AddRange(BitConverter.GetBytes(bufferFwRegionData.IriIMsbVect1.Value));
                        res.AddRange(BitConverter.GetBytes(bufferFwRegionData.IriRLsbVect0.Value));
                        res.AddRange(BitConverter.GetBytes(bufferFwRegionData.IriRMsbVect1.Value));

                        if (bufferFwRegionData.DebugBufferSize.HasValue)
                        {
                            res.AddRange(BitConverter.GetBytes(bufferFwRegionData.DebugBufferSize.Value));
                        }
                        if (bufferFwRegionData.DbgBuffLocation.HasValue)
                        {
                            res.AddRange(BitConverter.GetBytes(bufferFwRegionData.DbgBuffLocation.Value));
                        }
                    }
                }
            }
            else if (bufferFwRegionData.SpecialDeviceMemoryData.StructVersion == 51 || bufferFwRegionData.SpecialDeviceMemoryData.StructVersion == 101)
            {
                if (bufferFwRegionData.ScuIClk.HasValue && bufferFwRegionData.ScuIGp2RefClk.HasValue)
                {
                    res.AddRange(BitConverter.GetBytes(bufferFwRegionData.ScuIClk.Value));
                    res.AddRange(BitConverter.GetBytes(bufferFwRegionData.ScuIGp2RefClk.Value));
                }
            }
            else if (bufferFwRegionData.SpecialDeviceMemoryData.StructVersion == 52 || bufferFwRegionData.SpecialDeviceMemoryData.StructVersion == 54 || bufferFwRegionData.SpecialDeviceMemoryData.StructVersion == 56 ||
                     bufferFwRegionData.SpecialDeviceMemoryData.StructVersion == 102 || bufferFwRegionData.SpecialDeviceMemoryData.StructVersion == 104 || bufferFwRegionData.SpecialDeviceMemoryData.StructVersion == 106 ||
                     bufferFwRegionData.SpecialDeviceMemoryData.StructVersion == 152)
            {
                // Covers the three bands that carry aux types and clock sets. Each Wrdm clock is
                // written on its own presence. The slave values are null for 52 to 102, so the
                // master clocks come out adjacent there, and from 104 they come out interleaved
                // with the slaves.
                if (bufferFwRegionData.AuxINcfType.HasValue && bufferFwRegionData.AuxRNcfType.HasValue)
                {
                    res.AddRange(BitConverter.GetBytes(bufferFwRegionData.AuxINcfType.Value));
                    res.AddRange(BitConverter.GetBytes(bufferFwRegionData.AuxRNcfType.Value));

                    if (bufferFwRegionData.WrdmClkMaster.HasValue)
                    {
                        res.AddRange(BitConverter.GetBytes(bufferFwRegionData.WrdmClkMaster.Value));
                    }
                    if (bufferFwRegionData.WrdmClkSlave.HasValue)
                    {
                        res.AddRange(BitConverter.GetBytes(bufferFwRegionData.WrdmClkSlave.Value));
                    }
                    if (bufferFwRegionData.WrdmGp2RefClkMaster.HasValue)
                    {
                        res.AddRange(BitConverter.GetBytes(bufferFwRegionData.WrdmGp2RefClkMaster.Value));
                    }
                    if (bufferFwRegionData.WrdmGp2RefClkSlave.HasValue)
                    {
                        res.AddRange(BitConverter.GetBytes(bufferFwRegionData.WrdmGp2RefClkSlave.Value));
                    }

                    // The R clock pair and its slave pair each go out only when both halves are
                    // set, and the slave pair is set only for versions 104 and up.
                    if (bufferFwRegionData.ScuRClk.HasValue && bufferFwRegionData.ScuRGp2RefClk.HasValue)
                    {
                        res.AddRange(BitConverter.GetBytes(bufferFwRegionData.ScuRClk.Value));
                        res.AddRange(BitConverter.GetBytes(bufferFwRegionData.ScuRGp2RefClk.Value));
                    }
                    if (bufferFwRegionData.ScuRClkSlave.HasValue && bufferFwRegionData.ScuRGp2RefClkSlave.HasValue)
                    {
                        res.AddRange(BitConverter.GetBytes(bufferFwRegionData.ScuRClkSlave.Value));
                        res.AddRange(BitConverter.GetBytes(bufferFwRegionData.ScuRGp2RefClkSlave.Value));
                    }

                    if (bufferFwRegionData.ScuIClk.HasValue && bufferFwRegionData.ScuIGp2RefClk.HasValue &&
                        bufferFwRegionData.ScuIClkBt.HasValue && bufferFwRegionData.ScuIGp2RefClkBt.HasValue)
                    {
                        res.AddRange(BitConverter.GetBytes(bufferFwRegionData.ScuIClk.Value));
                        res.AddRange(BitConverter.GetBytes(bufferFwRegionData.ScuIGp2RefClk.Value));
                        res.AddRange(BitConverter.GetBytes(bufferFwRegionData.ScuIClkBt.Value));
                        res.AddRange(BitConverter.GetBytes(bufferFwRegionData.ScuIGp2RefClkBt.Value));

                        if (bufferFwRegionData.DbgiClk.HasValue && bufferFwRegionData.DbgiGp2RefClk.HasValue)
                        {
                            res.AddRange(BitConverter.GetBytes(bufferFwRegionData.DbgiClk.Value));
                            res.AddRange(BitConverter.GetBytes(bufferFwRegionData.DbgiGp2RefClk.Value));
                        }

                        // For 52 to 100 the parser sets the vectors only when bytes remained after
                        // the clocks, so their absence here also drops size and location.
                        if (bufferFwRegionData.IriILsbVect0.HasValue && bufferFwRegionData.IriIMsbVect1.HasValue &&
                            bufferFwRegionData.IriRLsbVect0.HasValue && bufferFwRegionData.IriRMsbVect1.HasValue)
                        {
                            res.AddRange(BitConverter.GetBytes(bufferFwRegionData.IriILsbVect0.Value));
                            res.AddRange(BitConverter.GetBytes(bufferFwRegionData.IriIMsbVect1.Value));
                            res.AddRange(BitConverter.GetBytes(bufferFwRegionData.IriRLsbVect0.Value));
                            res.AddRange(BitConverter.GetBytes(bufferFwRegionData.IriRMsbVect1.Value));

                            // The jacket fields go out only when all nine are set, which the
                            // parser does only when more than four bytes remained after the
                            // vectors.
                            if (bufferFwRegionData.JacketMdrngCfg.HasValue && bufferFwRegionData.JacketScuCfg.HasValue &&
                                bufferFwRegionData.JacketMfPcieCfgGrp16.HasValue && bufferFwRegionData.JacketMfPcieCfgGrp17.HasValue &&
                                bufferFwRegionData.JacketMfPcieCfgGrp18.HasValue && bufferFwRegionData.JacketMfPcieCfgGrp19.HasValue &&
                                bufferFwRegionData.JacketMfPcieCfgGrp20.HasValue && bufferFwRegionData.JacketMfPcieCfgGrp21.HasValue &&
                                bufferFwRegionData.JacketMfPcieCfgGrp22.HasValue)
                            {
                                res.Add(bufferFwRegionData.JacketMdrngCfg.Value);
                                res.Add(bufferFwRegionData.JacketScuCfg.Value);
                                res.AddRange(BitConverter.GetBytes(bufferFwRegionData.JacketMfPcieCfgGrp16.Value));
                                res.AddRange(BitConverter.GetBytes(bufferFwRegionData.JacketMfPcieCfgGrp17.Value));
                                res.AddRange(BitConverter.GetBytes(bufferFwRegionData.JacketMfPcieCfgGrp18.Value));
                                res.AddRange(BitConverter.GetBytes(bufferFwRegionData.JacketMfPcieCfgGrp19.Value));
                                res.AddRange(BitConverter.GetBytes(bufferFwRegionData.JacketMfPcieCfgGrp20.Value));
                                res.AddRange(BitConverter.GetBytes(bufferFwRegionData.JacketMfPcieCfgGrp21.Value));
                                res.AddRange(BitConverter.GetBytes(bufferFwRegionData.JacketMfPcieCfgGrp22.Value));
                            }

                            // Size precedes location, the same order in which the parser reads
                            // them.
                            if (bufferFwRegionData.DebugBufferSize.HasValue)
                            {
                                res.AddRange(BitConverter.GetBytes(bufferFwRegionData.DebugBufferSize.Value));
                            }
                            if (bufferFwRegionData.DbgBuffLocation.HasValue)
                            {
                                res.AddRange(BitConverter.GetBytes(bufferFwRegionData.DbgBuffLocation.Value));
                            }
                        }
                    }
                }
            }

            return res;
        }
    }
}
