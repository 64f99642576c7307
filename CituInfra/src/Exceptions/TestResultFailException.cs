/*
 * Exception whose message carries the text of a failed test result.
 */
namespace CituInfra.Exceptions;

public class TestResultFailException(string failText) : Exception($"Test result failure: {failText}") 
{
}
