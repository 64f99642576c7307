using System;
using System.IO;
using System.Linq;
using Evdaren.Data.ImageParser.Parser;
using Evdaren.Data.ImageParser.YoyoImageDetector;
using Evdaren.Data.Tlv.Parser;
using Evdaren.Data.Tlv.Parser.Collection.Extensions;

// Lists the regions of a firmware dump file, or the debug TLVs of a firmware TLV file:
//   dotnet run --project examples/EvdarenData -- <file.dump>   (sample: examples/EvdarenData/sample/memory.dump)
//   dotnet run --project examples/EvdarenData -- --tlv <file>
if (args.Length == 2 && args[0] == "--tlv")
{
    foreach (var tlv in TlvDataParser.CreateNew().GetAllTlvStructs(File.ReadAllBytes(args[1])).ToFlatList())
    {
        Console.WriteLine(string.Join(", ", tlv.Select(pair => $"{pair.Key}={pair.Value}")));
    }
    return 0;
}

if (args.Length != 1)
{
    Console.Error.WriteLine("usage: <file.dump> | --tlv <file>");
    return 1;
}

var detector = YoyoDumpImageDetector.CreateNew();
var kind = detector.IsWifiYoyoDumpImage(args[0]) ? "WiFi" : detector.IsBtYoyoDumpImage(args[0]) ? "BT" : detector.IsMfuartYoyoDumpImage(args[0]) ? "MFUART" : null;
if (kind == null)
{
    Console.Error.WriteLine($"{args[0]} is not a dump file");
    return 1;
}

Console.WriteLine($"{kind} dump");
foreach (var region in YoyoImageParser.CreateNew().GetAllYoyoDataFromDumpFile(args[0]))
{
    var header = region.RegionHeader;
    Console.WriteLine($"type {header.RegionType} id {header.RegionId} '{header.HeaderDescriptor?.RegionName}': {region.Data?.GetType().Name ?? "not decoded"}");
}
return 0;
