/*
 * One string from a strings section, paired with its address.
 */
namespace Elf.Core.API.Sections.Strings.Data
{
    public interface IStringEntry
    {
        uint Address { get; }

        string Data { get; }
    }
}
