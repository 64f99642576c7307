/*
 * A stack section exposing start and end addresses plus a size.
 */
namespace Elf.Core.API.Sections.Stack
{
    public interface IStackSection : IElfSection
    {
        uint StartAddress { get; }

        uint EndAddress { get; }

        uint Size { get; }
    }
}
