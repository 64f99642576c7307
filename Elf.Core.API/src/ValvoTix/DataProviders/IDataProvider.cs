/*
 * Maps a variable's address to an offset value.
 */
namespace Elf.Core.API.ValvoTix.DataProviders
{
    public interface IDataProvider
    {
        uint GetVariableOffset(uint variableAddress);
    }
}
