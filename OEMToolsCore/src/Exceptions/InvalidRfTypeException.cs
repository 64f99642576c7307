/*
 * Error raised for an RF id with no mapping, listing the accepted ids comma-separated.
 */
namespace OEMToolsCore.Exceptions;

public class InvalidRfTypeException : Exception
{
    public InvalidRfTypeException(uint rfId, IEnumerable<uint> validRfIds)
        : base($"Invalid RF Id: {rfId} - Valid values: {string.Join(",", validRfIds)}")
    {
    }
}
