/*
 * Holds the four MAC-side receive clock delay values and moves them between the
 * XvtDphyMarginingMac wrapper type, copies of this class and a CSV row. The base class calls the
 * CSV overrides, which map cells 1 to 4 to the properties in declaration order. Equality, hashing,
 * IsEmpty and Clone cover exactly these four bytes.
 */
using XvtCommandsDotNetWrapper.WifiCommands;

namespace CituInfra.Configurations.CnvioMargining;

public class CnvioMarginingMacConfigurations : CnvioMarginingConfigBase
{
    /// <summary>
    /// A separate file name from the CRF default, so the two sides keep their own defaults.
    /// </summary>
    public const string DEFAULT_MARGINING_CSV_NAME = "defaultMarginingMacParams.csv";

    protected override string GetDefaultCsvConfigPath()
    {
        return DEFAULT_MARGINING_CSV_NAME;
    }

    public byte RxClockDelayD0P0 { get; set; }
    public byte RxClockDelayD0P90 { get; set; }
    public byte RxClockDelayD1P0 { get; set; }
    public byte RxClockDelayD1P90 { get; set; }

    public CnvioMarginingMacConfigurations()
    {
    }

    /// <summary>
    /// Copies all four fields, so this and CreateCnvioMarginingConfig convert losslessly in both
    /// directions.
    /// </summary>
    public CnvioMarginingMacConfigurations(XvtDphyMarginingMac xvtDphyMarginingMac)
    {
        RxClockDelayD0P0 = xvtDphyMarginingMac.RxClockDelayD0P0;
        RxClockDelayD0P90 = xvtDphyMarginingMac.RxClockDelayD0P90;
        RxClockDelayD1P0 = xvtDphyMarginingMac.RxClockDelayD1P0;
        RxClockDelayD1P90 = xvtDphyMarginingMac.RxClockDelayD1P90;
    }

    public CnvioMarginingMacConfigurations(CnvioMarginingMacConfigurations cnvioMarginingMacConfigurations)
    {
        RxClockDelayD0P0 = cnvioMarginingMacConfigurations.RxClockDelayD0P0;
        RxClockDelayD0P90 = cnvioMarginingMacConfigurations.RxClockDelayD0P90;
        RxClockDelayD1P0 = cnvioMarginingMacConfigurations.RxClockDelayD1P0;
        RxClockDelayD1P90 = cnvioMarginingMacConfigurations.RxClockDelayD1P90;
    }

    /// <summary>
    /// Builds the wrapper command type from all four values.
    /// </summary>
    public XvtDphyMarginingMac CreateCnvioMarginingConfig()
    {
        return new XvtDphyMarginingMac()
        {
            RxClockDelayD0P0 = RxClockDelayD0P0,
            RxClockDelayD0P90 = RxClockDelayD0P90,
            RxClockDelayD1P0 = RxClockDelayD1P0,
            RxClockDelayD1P90 = RxClockDelayD1P90
        };
    }

    /// <summary>
    /// Reads columns 1 to 4 and ignores column 0. A row shorter than five cells throws, and each
    /// cell must parse as 0 to 255 or Convert.ToByte throws.
    /// </summary>
    protected override void ParseCsvConfigRow(string[] configRow)
    {
        RxClockDelayD0P0 = Convert.ToByte(configRow[1]);
        RxClockDelayD0P90 = Convert.ToByte(configRow[2]);
        RxClockDelayD1P0 = Convert.ToByte(configRow[3]);
        RxClockDelayD1P90 = Convert.ToByte(configRow[4]);
    }

    /// <summary>
    /// Emits the four values in the order ParseCsvConfigRow reads them from column 1.
    /// </summary>
    protected override IEnumerable<string> CreateCsvConfigRow()
    {
        return new List<string>()
        {
            RxClockDelayD0P0.ToString(),
            RxClockDelayD0P90.ToString(),
            RxClockDelayD1P0.ToString(),
            RxClockDelayD1P90.ToString()
        };
    }

    /// <summary>
    /// The as cast gives null for null or for another type, and that case returns false.
    /// </summary>
    public override bool Equals(object? obj)
    {
        CnvioMarginingMacConfigurations cnvioMarginingConfigurationsMac = obj as CnvioMarginingMacConfigurations;
        if (cnvioMarginingConfigurationsMac == null)
        {
            return false;
        }

        return AreEquals(cnvioMarginingConfigurationsMac);
    }

    /// <summary>
    /// True only when all four delays are zero.
    /// </summary>
    public bool IsEmpty()
    {
        return Equals(new CnvioMarginingMacConfigurations ());
    }

    public CnvioMarginingMacConfigurations Clone()
    {
        return new CnvioMarginingMacConfigurations(this);
    }

    private bool AreEquals(CnvioMarginingMacConfigurations cnvioMarginingConfigurations) 
    {
        return RxClockDelayD0P0 == cnvioMarginingConfigurations.RxClockDelayD0P0 &&
                RxClockDelayD0P90 == cnvioMarginingConfigurations.RxClockDelayD0P90 &&
                RxClockDelayD1P0 == cnvioMarginingConfigurations.RxClockDelayD1P0 &&
                RxClockDelayD1P90 == cnvioMarginingConfigurations.RxClockDelayD1P90;
    }

    /// <summary>
    /// Hashes the same four fields AreEquals compares, so equal instances hash alike.
    /// </summary>
    public override int GetHashCode()
    {
        return HashCode.Combine(RxClockDelayD0P0, RxClockDelayD0P90, RxClockDelayD1P0, RxClockDelayD1P90);
    }

    /// <summary>
    /// Unlike the CRF ToString, this output ends with a newline after the last value.
    /// </summary>
    public override string ToString()
    {
        return $"Cnvio Margining Mac Configuration{Environment.NewLine}" +
               $"RxClockDelayD0P0: {RxClockDelayD0P0}{Environment.NewLine}" +
               $"RxClockDelayD0P90: {RxClockDelayD0P90}{Environment.NewLine}" +
               $"RxClockDelayD1P0: {RxClockDelayD1P0}{Environment.NewLine}" +
               $"RxClockDelayD1P90: {RxClockDelayD1P90}{Environment.NewLine}";
    }
}
