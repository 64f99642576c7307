/*
 * Names the three parsing modes; Run compares ParsingMode against these exact, case-sensitive
 * strings.
 */
namespace LdbgParser
{
    public static class LdbgParserCores
    {
        public static readonly string Wifi = "Wifi";
        public static readonly string Mfuart = "Mfuart";
        public static readonly string Auxiliary = "Auxiliary";
    }
}
