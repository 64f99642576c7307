/*
 * Holds one set of CRF-side margining values as bytes plus a uint amplitude, and converts them to
 * and from the wrapper command types and a CSV row. Each wrapper constructor copies only the
 * fields that type carries, and the rest stay at zero. The base class decides when the CSV
 * overrides run; this class only maps cells to properties in a fixed order. Equality, hashing,
 * IsEmpty and ToString all cover the same eight properties.
 */
using XvtCommandsDotNetWrapper.WifiCommands;

namespace CituInfra.Configurations.CnvioMargining;

public class CnvioMarginingCrfConfigurations : CnvioMarginingConfigBase
{
    /// <summary>
    /// A bare file name with no directory, returned as the default CSV path.
    /// </summary>
    public const string DEFAULT_MARGINING_CSV_NAME = "defaultMarginingParams.csv";

    protected override string GetDefaultCsvConfigPath()
    {
        return DEFAULT_MARGINING_CSV_NAME;
    }

    public byte RxClockDelay { get; set; }
    public byte RxDataDelay { get; set; }
    public byte RxClockDelayD0 { get; set; }
    public byte RxClockDelayD1 { get; set; }
    public byte RxClockCommonLevel { get; set; }
    public byte TxClockDelay { get; set; }
    public uint TxClockAmplitude { get; set; }
    public byte TxClockCommonLevel { get; set; }

    public CnvioMarginingCrfConfigurations()
    {
    }

    /// <summary>
    /// Copies the six fields XvtDphyMargining carries; RxClockDelayD0 and RxClockDelayD1 stay at
    /// zero.
    /// </summary>
    public CnvioMarginingCrfConfigurations(XvtDphyMargining xvtDphyMargining)
    {
        RxDataDelay = xvtDphyMargining.RxDataDelay;
        RxClockDelay = xvtDphyMargining.RxClockDelay;
        RxClockCommonLevel = xvtDphyMargining.RxClockCommonLevel;
        TxClockDelay = xvtDphyMargining.TxClockDelay;
        TxClockCommonLevel = xvtDphyMargining.TxClockCommonLevel;
        TxClockAmplitude = xvtDphyMargining.TxClockAmplitude;
    }

    /// <summary>
    /// Copies only the three V1 fields and leaves the other five at zero, so IsEmpty on the result
    /// is true only when all three of these are zero.
    /// </summary>
    public CnvioMarginingCrfConfigurations(XvtDphyMarginingV1 xvtDphyMargining)
    {
        RxClockDelayD0 = xvtDphyMargining.RxClockDelayD0;
        RxClockDelayD1 = xvtDphyMargining.RxClockDelayD1;
        TxClockAmplitude = xvtDphyMargining.TxClockAmplitude;
    }

    /// <summary>
    /// Copy constructor that Clone relies on; every property is a value type, so the copy shares
    /// nothing with the source.
    /// </summary>
    public CnvioMarginingCrfConfigurations(CnvioMarginingCrfConfigurations configurations)
    {
        RxClockDelay = configurations.RxClockDelay;
        RxDataDelay = configurations.RxDataDelay;
        RxClockDelayD0 = configurations.RxClockDelayD0;
        RxClockDelayD1 = configurations.RxClockDelayD1;
        RxClockCommonLevel = configurations.RxClockCommonLevel;
        TxClockDelay = configurations.TxClockDelay;
        TxClockAmplitude = configurations.TxClockAmplitude;
        TxClockCommonLevel = configurations.TxClockCommonLevel;
    }

    public CnvioMarginingCrfConfigurations(XvtCommandsDotNetWrapper.WifiCommands.CnvioMargining configurations)
    {
        RxClockDelay = configurations.RxClockDelay;
        RxDataDelay = configurations.RxDataDelay;
        RxClockDelayD0 = configurations.RxClockDelayD0;
        RxClockDelayD1 = configurations.RxClockDelayD1;
        RxClockCommonLevel = configurations.RxClockCommonLevel;
        TxClockDelay = configurations.TxClockDelay;
        TxClockAmplitude = configurations.TxClockAmplitude;
        TxClockCommonLevel = configurations.TxClockCommonLevel;
    }

    /// <summary>
    /// Reads columns 1 to 8 in property order and ignores column 0, so a row needs at least nine
    /// cells. Each cell must be integer text from 0 to 255 or Convert.ToByte throws, and
    /// TxClockAmplitude is read the same way.
    /// </summary>
    protected override void ParseCsvConfigRow(string[] configRow)
    {
        RxClockDelay = Convert.ToByte(configRow[1]);
        RxDataDelay = Convert.ToByte(configRow[2]);
        RxClockDelayD0 = Convert.ToByte(configRow[3]);
        RxClockDelayD1 = Convert.ToByte(configRow[4]);
        RxClockCommonLevel = Convert.ToByte(configRow[5]);
        TxClockDelay = Convert.ToByte(configRow[6]);
        TxClockAmplitude = Convert.ToByte(configRow[7]);
        TxClockCommonLevel = Convert.ToByte(configRow[8]);
    }

    /// <summary>
    /// Emits the eight values in the order ParseCsvConfigRow reads them from column 1, with nothing
    /// in front of the first value.
    /// </summary>
    protected override IEnumerable<string> CreateCsvConfigRow()
    {
        return new List<string>() { RxClockDelay.ToString(), RxDataDelay.ToString(), RxClockDelayD0.ToString(), RxClockDelayD1.ToString(), RxClockCommonLevel.ToString(), TxClockDelay.ToString(), TxClockAmplitude.ToString(), TxClockCommonLevel.ToString() };
    }

    public XvtDphyMargining CreateXvtDphyMargining()
    {
        return new XvtDphyMargining()
        {
            RxDataDelay = RxDataDelay,
            TxClockDelay = TxClockDelay,
            RxClockDelay = RxClockDelay,
            TxClockAmplitude = TxClockAmplitude,
            TxClockCommonLevel = TxClockCommonLevel,
            RxClockCommonLevel = RxClockCommonLevel,
        };
    }

    /// <summary>
    /// Carries only RxClockDelayD0, RxClockDelayD1 and TxClockAmplitude; the other five values are
    /// left out.
    /// </summary>
    public XvtDphyMarginingV1 CreateXvtDphyMarginingV1()
    {
        return new XvtDphyMarginingV1()
        {
            RxClockDelayD0 = RxClockDelayD0,
            RxClockDelayD1 = RxClockDelayD1,
            TxClockAmplitude = TxClockAmplitude
        };
    }

    /// <summary>
    /// Null or any other type gives false, because the is-not pattern fails on null; otherwise all
    /// eight fields decide.
    /// </summary>
    public override bool Equals(object? obj)
    {
        if(obj is not CnvioMarginingCrfConfigurations)
        {
             return false;
        }

        CnvioMarginingCrfConfigurations cnvioMarginingConfigurationsCrf = (CnvioMarginingCrfConfigurations)obj;
        return AreEquals(cnvioMarginingConfigurationsCrf);
    }

    /// <summary>
    /// True only when all eight fields are zero, the state the parameterless constructor leaves.
    /// </summary>
    public bool IsEmpty()
    {
        return Equals(new CnvioMarginingCrfConfigurations());
    }

    public CnvioMarginingCrfConfigurations Clone()
    {
        return new CnvioMarginingCrfConfigurations(this);
    }

    private bool AreEquals(CnvioMarginingCrfConfigurations cnvioMarginingConfigurations) 
    {
        return RxClockDelay == cnvioMarginingConfigurations.RxClockDelay &&
                RxDataDelay == cnvioMarginingConfigurations.RxDataDelay &&
                RxClockDelayD0 == cnvioMarginingConfigurations.RxClockDelayD0 &&
                RxClockDelayD1 == cnvioMarginingConfigurations.RxClockDelayD1 &&
                RxClockCommonLevel == cnvioMarginingConfigurations.RxClockCommonLevel &&
                TxClockDelay == cnvioMarginingConfigurations.TxClockDelay &&
                TxClockAmplitude == cnvioMarginingConfigurations.TxClockAmplitude && 
                TxClockCommonLevel == cnvioMarginingConfigurations.TxClockCommonLevel;
    }

    /// <summary>
    /// Hashes the same eight fields AreEquals compares, so equal instances hash alike; keep the two
    /// lists in step.
    /// </summary>
    public override int GetHashCode()
    {
        return HashCode.Combine(RxClockDelay, RxDataDelay, RxClockDelayD0, RxClockDelayD1, RxClockCommonLevel, TxClockDelay, TxClockAmplitude, TxClockCommonLevel);
    }

    /// <summary>
    /// Prints a header line, then one "name: value" line per field, with no newline after the last
    /// one.
    /// </summary>
    public override string ToString()
    {
        return $"Cnvio Margining Configuration{Environment.NewLine}" +
               $"RxClockDelay: {RxClockDelay}{Environment.NewLine}" +
               $"RxDataDelay: {RxDataDelay}{Environment.NewLine}" +
               $"RxClockDelayD0: {RxClockDelayD0}{Environment.NewLine}" +
               $"RxClockDelayD1: {RxClockDelayD1}{Environment.NewLine}" +
               $"RxClockCommonLevel: {RxClockCommonLevel}{Environment.NewLine}" +
               $"TxClockDelay: {TxClockDelay}{Environment.NewLine}" +
               $"TxClockAmplitude: {TxClockAmplitude}{Environment.NewLine}" +
               $"TxClockCommonLevel: {TxClockCommonLevel}";
    }
}
