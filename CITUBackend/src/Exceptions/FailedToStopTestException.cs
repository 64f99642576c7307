/*
 * Exception with a fixed message for a stop requested with no test.
 */
using System;

namespace CITUBackend.Exceptions;

public class FailedToStopTestException : Exception
{
    public FailedToStopTestException() : base("Failed to stop test - not test is running.")
    {

    }
}
