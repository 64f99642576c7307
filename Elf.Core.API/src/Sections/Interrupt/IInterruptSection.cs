/*
 * A section that also reports a start and an end address.
 */
namespace Elf.Core.API.Sections.Interrupt
{
    public interface IInterruptSection : IElfSection
    {
        uint StartAddress { get; }

        uint EndAddress { get; }
    }
}
