/*
 * Exception whose message names the CSV file path that was rejected.
 */
namespace CituInfra.Exceptions;

public class InvalidCsvFilePathException(string csvFilePath) : Exception($"Invalid CSV file path: {csvFilePath}")
{
}
