/*
 * Base contract for each section: its name and its raw content bytes.
 */
namespace Elf.Core.API.Sections
{
    public interface IElfSection
    {
        string Name { get; }

        byte[] Content { get; }
    }
}
