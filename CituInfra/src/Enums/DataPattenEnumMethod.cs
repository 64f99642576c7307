/*
 * Lists the data patterns lying strictly between the FirstValidPattern and LastValidPattern
 * markers, in Enum.GetValues order.
 */
namespace CituInfra.Enums;

public static class DataPattenEnumMethod
{
    public static IEnumerable<DataPattern> GetAllDataPatterns()
    {
        var dataPatterns = ((IEnumerable<DataPattern>)Enum.GetValues(typeof(DataPattern))).ToList();
        var firstValidPatternIndex = dataPatterns.FindIndex(r => r == DataPattern.FirstValidPattern);
        var lastValidPatternIndex = dataPatterns.FindIndex(r => r == DataPattern.LastValidPattern);

        // With the markers at indexes 0 and 5, this is Skip(1).Take(4), giving indexes 1 to 4, so
        // both markers are left out.
        return dataPatterns.Skip(firstValidPatternIndex + 1).Take(lastValidPatternIndex - firstValidPatternIndex - 1);
    }
}
