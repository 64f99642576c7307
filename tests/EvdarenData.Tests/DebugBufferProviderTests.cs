using System.Linq;
using Evdaren.Data.DbgBuffer;
using Evdaren.Data.Memory.Special;
using Xunit;

namespace EvdarenData.Tests
{
    public class DebugBufferProviderTests
    {
        /// <summary>
        /// Struct version 2. SizeInBytes (96) must equal the length of the serialized body after
        /// the special-memory header. Both lists need QuasarDbgcNum entries.
        /// </summary>
        internal static DebugBufferConfig VersionTwoConfig() => new DebugBufferConfig
        {
            SpecialDeviceMemoryData = new SpecialDeviceMemoryData { SpecialAddrType = 4, StructVersion = 2, BaseAddress = 0x7000, SizeInBytes = 96 },
            SramBufferConfig = new DebugBufferAddressAndPtr { BaseAddress = 0x1000, Size = 0x100, WrPtr = 0x1008 },
            SramBufferWrpCnt = 5,
            DbgcIfBufferCfgs = Enumerable.Range(1, DbgBufferDefs.QuasarDbgcNum).Select(i => new DebugBufferAddressAndPtr { BaseAddress = (uint)i << 16, Size = 0x200, WrPtr = ((uint)i << 16) + 4 }).ToList(),
            DramPtrs = Enumerable.Range(1, DbgBufferDefs.QuasarDbgcNum).Select(i => new DebugBufferPtr { WrPtr = (uint)i * 8, WrpCnt = (uint)i }).ToList()
        };

        [Fact]
        public void WritesAndReadsTheConfigOfEachStructVersionBand()
        {
            var provider = DebugBufferFwRegionDataProvider.CreateNew();
            var config = VersionTwoConfig();
            // Version 4 adds DbgBuffLocation, which makes the body 4 bytes longer than version 2's
            // 96.
            config.SpecialDeviceMemoryData.StructVersion = 4;
            config.SpecialDeviceMemoryData.SizeInBytes = 100;
            config.DbgBuffLocation = 2;
            var v104 = VersionTwoConfig();
            v104.SpecialDeviceMemoryData.StructVersion = 104;
            // This sum must match the serialized version-104 body exactly. Adding or removing a
            // field means changing it, or the length assertion below fails.
            v104.SpecialDeviceMemoryData.SizeInBytes = 16 + DbgBufferDefs.BlazarDbgcNum * 20 + 4 + 12 * 4 + 8 + 16 + 4;
            // The 104 layout sizes both per-DBGC lists by BlazarDbgcNum instead of QuasarDbgcNum.
            v104.DbgcIfBufferCfgs = Enumerable.Range(0, DbgBufferDefs.BlazarDbgcNum).Select(i => new DebugBufferAddressAndPtr { BaseAddress = (uint)i }).ToList();
            v104.DramPtrs = Enumerable.Range(0, DbgBufferDefs.BlazarDbgcNum).Select(i => new DebugBufferPtr { WrPtr = (uint)i }).ToList();
            v104.AuxINcfType = 1; v104.AuxRNcfType = 2;
            v104.WrdmClkMaster = 3; v104.WrdmClkSlave = 4; v104.WrdmGp2RefClkMaster = 5; v104.WrdmGp2RefClkSlave = 6;
            v104.ScuRClk = 7; v104.ScuRGp2RefClk = 8; v104.ScuRClkSlave = 9; v104.ScuRGp2RefClkSlave = 10;
            v104.ScuIClk = 11; v104.ScuIGp2RefClk = 12; v104.ScuIClkBt = 13; v104.ScuIGp2RefClkBt = 14;
            v104.IriILsbVect0 = 15; v104.IriIMsbVect1 = 16; v104.IriRLsbVect0 = 17; v104.IriRMsbVect1 = 18;
            v104.JacketMdrngCfg = 19; v104.JacketScuCfg = 20; v104.JacketMfPcieCfgGrp16 = 21; v104.JacketMfPcieCfgGrp17 = 22; v104.JacketMfPcieCfgGrp18 = 23;
            v104.JacketMfPcieCfgGrp19 = 24; v104.JacketMfPcieCfgGrp20 = 25; v104.JacketMfPcieCfgGrp21 = 26; v104.JacketMfPcieCfgGrp22 = 27;
            v104.DbgBuffLocation = 28;

            foreach (var expected in new[] { VersionTwoConfig(), config, v104 })
            {
                var bytes = provider.GetDebugBufferFwTlvData(expected).ToArray();
                var header = new SpecialDeviceMemoryData(bytes);

                // Round trip rule: the declared size is the body length, and reading the body back
                // gives an equal config.
                Assert.Equal(expected.SpecialDeviceMemoryData.SizeInBytes, (uint)bytes.Length - SpecialDeviceMemoryData.HeaderSize);
                Assert.Equal(expected, provider.GetDebugBufferFwRegionData(header, bytes.Skip(SpecialDeviceMemoryData.HeaderSize)));
            }
        }

        [Fact]
        public void LeavesTheBuffersUnreadWhenTheSizeDoesNotMatch()
        {
            var provider = DebugBufferFwRegionDataProvider.CreateNew();
            var bytes = provider.GetDebugBufferFwTlvData(VersionTwoConfig()).Skip(SpecialDeviceMemoryData.HeaderSize).ToArray();

            // A declared size of 95 against the 96-byte body leaves the buffer fields null rather
            // than partly read.
            var parsed = provider.GetDebugBufferFwRegionData(new SpecialDeviceMemoryData { StructVersion = 2, SizeInBytes = 95 }, bytes);

            Assert.Null(parsed.SramBufferConfig);
            Assert.Null(parsed.DramPtrs);
        }
    }
}
