/*
 * Base for the CRF statistics kinds. ConvertValuesToDictionary maps each public property that has
 * a DisplayName and a non-null value to its text. The To methods cast to the packet or bitstream
 * subclass, and + calls the left operand's Add, so each subclass defines how two results combine.
 */
using System.ComponentModel;
using System.Reflection;

namespace CituInfra.Statistics.CRF;

public abstract class CRFStatisticsBase
{
    /// <summary>
    /// convert a class to dictionary.
    /// </summary>
    /// <returns>Dictionary with key-value</returns>
    public IDictionary<string, string> ConvertValuesToDictionary()
    {
        Dictionary<string, string> keyValuePair = [];

        foreach (var prop in GetType().GetProperties())
        {
            if (prop.GetCustomAttribute(typeof(DisplayNameAttribute)) is DisplayNameAttribute dp)
            {
                if (prop.GetValue(this)?.ToString() is string val)
                {
                    // Dictionary.Add throws ArgumentException on a repeated key, so two properties
                    // sharing a DisplayName fail here.
                    keyValuePair.Add(dp.DisplayName, val);
                }
            }
        }
        return keyValuePair;
    }

    public CRFPacketsStatistics ToCrfPacketStatistics()
    {
        return (CRFPacketsStatistics)this ?? throw new NullReferenceException();
    }

    public CRFBitstreamStatistics ToCrfBitStreamStatistics()
    {
        return (CRFBitstreamStatistics)this ?? throw new NullReferenceException();
    }

    public virtual bool IsPass { get; }

    protected abstract CRFStatisticsBase Add(CRFStatisticsBase directionStatistics);

    public static CRFStatisticsBase operator +(CRFStatisticsBase a, CRFStatisticsBase b) => a.Add(b);
}
