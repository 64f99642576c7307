/*
 * Parsers are registered by name with AddParser and fetched by the same name; the auxiliary
 * packets call AddParser before GetUSnifferParser on each construction.
 */
using LdbgParser.Packets;

namespace LdbgParser.Parsers
{
    public interface IParser
    {
        PeriphRegistersMap? PeriphParser { get; }

        USnifferEventParser GetUSnifferParser(string parserType);

        PeriphRegistersMap? GetPeriphParser();

        SignalAnalyzerNamesMap? GetSignalAnalyzerNamesMap();

        void AddParser(string parserType, ContextConfiguration config);
    }
}
