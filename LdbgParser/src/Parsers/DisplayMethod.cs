/*
 * Choices for rendering a decoded field value, such as hex, decimal, MAC address or flag.
 */
namespace LdbgParser.Parsers
{
    internal enum DisplayMethod
    {
        DisplayHex,
        DisplayMacAddress,
        DisplayDecimal,
        DisplayOctal,
        DisplaySystime,
        DisplayFunction,
        DisplayGlobal,
        DisplayFlag
    }
}
