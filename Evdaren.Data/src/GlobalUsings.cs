// Some files of this part name the dump types "Evdaren", others "Yoyo": they are one set of
// types. These aliases point the Evdaren names at the Yoyo types, so that the formatter's and the
// post-processor's `is` checks match the objects the parser and 009 create.
global using IEvdarenDumpSwInfo = Evdaren.Data.Software.IYoyoDumpSwInfo;
global using EvdarenRegionHeader = Evdaren.Data.Region.YoyoRegionHeader;
global using EvdarenFileFormatterContext = Evdaren.Data.Formatter.Context.YoyoFileFormatterContext;
global using FwEvdarenDbgRegionTypes = Evdaren.Data.Defs.FwYoyoDbgRegionTypes;
