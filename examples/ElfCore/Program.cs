using System;
using System.Linq;
using Elf.Core.API.Factory;
using Elf.Core.API.Sections.Interrupt;
using Elf.Core.API.Sections.Stack;
using Elf.Core.API.Sections.Strings;
using Elf.Core.API.Sections.SymbolTable;
using Elf.Core.Extensions.Sections.Strings;

namespace ElfCore.Example
{
    /// <summary>
    /// Example of the ELF readers (006/007/008): prints what they read from a 32-bit firmware ELF.
    /// Usage: dotnet run --project examples/ElfCore -- tests/Elf.Tests/Data/fw.elf
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("usage: ElfCore.Example <32-bit firmware ELF file>");
                return 1;
            }

            using (var elfService = ValvoTixElfServiceFactory.CreateNew().GetValvoTixElfService(args[0]))
            {
                var symbols = elfService.GetElfSection<ISymbolTableSection>();
                Console.WriteLine($"Files: {string.Join(", ", symbols.Files)}");
                Console.WriteLine($"Functions: {string.Join(", ", symbols.Functions.Select(f => $"{f.Name} 0x{f.StartAddress:X}-0x{f.EndAddress:X}"))}");
                Console.WriteLine($"Variables: {string.Join(", ", symbols.Variables.Select(v => $"{v.Name} 0x{v.Address:X} ({v.Size})"))}");

                var stack = elfService.GetElfSection<IStackSection>();
                Console.WriteLine(stack == null ? "Stack: none" : $"Stack: 0x{stack.StartAddress:X} down to 0x{stack.EndAddress:X} ({stack.Size})");
                var vectors = elfService.GetElfSection<IInterruptSection>();
                Console.WriteLine(vectors == null ? "Vectors: none" : $"Vectors: 0x{vectors.StartAddress:X}-0x{vectors.EndAddress:X}");

                var dataInfo = elfService.GetElfDataInfo();
                Console.WriteLine($"Data: 0x{dataInfo.DataAddressInfo?.Item1:X}-0x{dataInfo.DataAddressInfo?.Item2:X}, virtual data: 0x{dataInfo.VirtualDataAddressInfo?.Item1:X}-0x{dataInfo.VirtualDataAddressInfo?.Item2:X}");

                var imageType = elfService.GetCurrentImageType();
                var dataProvider = elfService.GetDataProvider(imageType);
                Console.WriteLine($"Image type: {imageType}");
                foreach (var variable in symbols.Variables)
                {
                    Console.WriteLine($"  {variable.Name}: offset 0x{dataProvider.GetVariableOffset(variable.Address):X}");
                }

                var strings = elfService.GetElfSection<IStringsSection>();
                Console.WriteLine(strings == null ? "Strings: none" : strings.ToYamlString());
            }

            return 0;
        }
    }
}
