/*
 * Declares a contract for formatting a data string with variable extra arguments.
 */
namespace Types.Extensions.String.DataFormatter
{
    interface IDataFormatter
    {
        string FormatData(string data, params object[] arguments);
    }
}
