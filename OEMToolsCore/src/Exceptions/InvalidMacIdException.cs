/*
 * Error raised for a MAC id with no mapping, listing the accepted ids comma-separated.
 */
namespace OEMToolsCore.Exceptions;

public class InvalidMacIdException : Exception
{
    public InvalidMacIdException(ushort macId, IEnumerable<ushort> validMacIds)
        : base($"Invalid MAC Id: {macId} - Valid values: {string.Join(",", validMacIds)}")
    {
    }
}
