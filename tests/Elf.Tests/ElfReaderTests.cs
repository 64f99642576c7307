using System;
using System.IO;
using System.Linq;
using System.Text;
using Elf.Core.API.ElfImage;
using Elf.Core.API.Factory;
using Elf.Core.API.Sections.Interrupt;
using Elf.Core.API.Sections.Stack;
using Elf.Core.API.Sections.Strings;
using Elf.Core.API.Sections.SymbolTable;
using Elf.Core.Extensions.Sections.Strings;
using Xunit;

namespace Elf.Tests
{
    /// <summary>
    /// Reads Data/fw.elf, a 32-bit image made from Data/fw.c and Data/fw.ld.
    /// </summary>
    public class ElfReaderTests
    {
        private static readonly string ElfPath = Path.Combine(AppContext.BaseDirectory, "Data", "fw.elf");

        [Fact]
        public void ElfService_ReadsStringsSymbolsStackVectorsAndDataInfo()
        {
            using var elfService = ElfServiceFactory.CreateNew().GetElfService(ElfPath);

            var strings = elfService.GetElfSection<IStringsSection>();
            // 0x400000 and 0x400008 are 4194304 and 4194312, the keys that ToYamlString writes.
            Assert.Equal(new[] { (0x400000u, "done"), (0x400008u, "hello %d\n") },
                strings.StringEntries.Select(e => (e.Address, e.Data)).ToArray());

            var symbols = elfService.GetElfSection<ISymbolTableSection>();
            Assert.Equal(new[] { "fw.c" }, symbols.Files);
            var function = Assert.Single(symbols.Functions);
            // fw_main spans 0x118 - 0x100 = 0x18, that is 24 bytes.
            Assert.Equal(("fw_main", 0x100u, 0x118u), (function.Name, function.StartAddress, function.EndAddress));
            // "MAIN" matches fw_main, although neither the case nor the whole name agrees.
            Assert.True(symbols.ContainsFunction("MAIN"));
            var table = symbols.GetVariable("g_theLogErrorTable");
            Assert.Equal((0x800000u, 32u), (table.Address, table.Size));
            Assert.Equal("g_theLogErrorTable", symbols.GetVariable(0x800000u).Name);
            // Linker-defined symbols have no type: they are the non-public variables.
            Assert.Contains("g_lmacDccmStart", symbols.NonPublicVariables.Select(v => v.Name));
            Assert.DoesNotContain("g_lmacDccmStart", symbols.PublicVariablesNames);

            var stack = elfService.GetElfSection<IStackSection>();
            // The stack runs downward: its start 0x900400 lies above its end 0x900000, and
            // 0x900400 - 0x900000 = 0x400 (1024 bytes).
            Assert.Equal((0x900400u, 0x900000u, 0x400u), (stack.StartAddress, stack.EndAddress, stack.Size));

            var vectors = elfService.GetElfSection<IInterruptSection>();
            Assert.Equal((0u, 0x10u), (vectors.StartAddress, vectors.EndAddress));

            // Writable+allocated sections: .data and .stack, and apart from them .virtual_data.
            var dataInfo = elfService.GetElfDataInfo();
            // The range runs from g_theLogErrorTable at 0x800000 up to the stack start at
            // 0x900400.
            Assert.Equal(Tuple.Create(0x800000u, 0x900400u), dataInfo.DataAddressInfo);
            Assert.Equal(Tuple.Create(0xC00000u, 0xC00010u), dataInfo.VirtualDataAddressInfo);
        }

        [Fact]
        public void ValvoTixElfService_DetectsImageTypeAndHandsOutItsDataProvider()
        {
            using var elfService = ValvoTixElfServiceFactory.CreateNew().GetValvoTixElfService(ElfPath);

            var imageType = elfService.GetCurrentImageType();
            Assert.Equal(ElfImageType.Lmac, imageType);

            // g_lmacDccmStart (0x800000) + 0x1000 maps to g_physicalLmac1DccmStart (0xA00000).
            var dataProvider = elfService.GetDataProvider(imageType);
            // 0xA00000 - 0x800000 = 0x200000. The strings at 0x400000 lie outside the mapped
            // region and get 0.
            Assert.Equal(0x200000u, dataProvider.GetVariableOffset(0x800000u));
            Assert.Equal(0u, dataProvider.GetVariableOffset(0x400000u));
            // An image type of NotDefined maps nothing, even for an address that Lmac maps.
            Assert.Equal(0u, elfService.GetDataProvider(ElfImageType.NotDefined).GetVariableOffset(0x800000u));
        }

        [Fact]
        public void ToYamlString_MapsEachStringAddressToItsText()
        {
            using var elfService = ElfServiceFactory.CreateNew().GetElfService(ElfPath);
            var strings = elfService.GetElfSection<IStringsSection>();

            // Line endings are normalised so that the comparison holds on Windows too.
            Assert.Equal("4194304: done\n4194312: hello %d\n", strings.ToYamlString().Replace("\r\n", "\n"));
            Assert.Equal("fw:\n  4194304: done\n  4194312: hello %d\n", strings.ToYamlString("fw").Replace("\r\n", "\n"));
        }

        [Fact]
        public void MissingSymbolTable_GivesNullSectionAndUndefinedImageType()
        {
            // Same image with its ".symtab" section renamed, so the ELF has no symbol table.
            var bytes = File.ReadAllBytes(ElfPath);
            // Latin1 maps each byte to one char, so a string index is also a byte offset.
            var text = Encoding.Latin1.GetString(bytes);
            // The NUL on both sides matches only the whole section name.
            var at = text.IndexOf("\0.symtab\0", StringComparison.Ordinal);
            Assert.True(at >= 0);
            // at + 7 is the "b" of ".symtab". Replacing one byte keeps every length and offset in
            // the file unchanged.
            bytes[at + 7] = (byte)'X';
            var path = Path.Combine(Path.GetTempPath(), $"fw-nosymtab-{Guid.NewGuid():N}.elf");
            File.WriteAllBytes(path, bytes);
            try
            {
                using var elfService = ValvoTixElfServiceFactory.CreateNew().GetValvoTixElfService(path);

                Assert.Null(elfService.GetElfSection<ISymbolTableSection>());
                Assert.Equal(ElfImageType.NotDefined, elfService.GetCurrentImageType());
                // Other sections are still read without a symbol table.
                Assert.NotNull(elfService.GetElfSection<IStringsSection>());
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void MissingPhysicalStartSymbol_GivesNoOffset()
        {
            // Same image with the symbol g_physicalLmac1DccmStart renamed; its start and size symbols stay.
            var bytes = File.ReadAllBytes(ElfPath);
            var at = Encoding.Latin1.GetString(bytes).IndexOf("\0g_physicalLmac1DccmStart\0", StringComparison.Ordinal);
            Assert.True(at >= 0);
            // at + 1 is the leading "g". The name keeps its length, so no offset in the file
            // shifts.
            bytes[at + 1] = (byte)'X';
            var path = Path.Combine(Path.GetTempPath(), $"fw-nophysicalstart-{Guid.NewGuid():N}.elf");
            File.WriteAllBytes(path, bytes);
            try
            {
                using var elfService = ValvoTixElfServiceFactory.CreateNew().GetValvoTixElfService(path);

                Assert.Equal(0u, elfService.GetDataProvider(ElfImageType.Lmac).GetVariableOffset(0x800000u));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
