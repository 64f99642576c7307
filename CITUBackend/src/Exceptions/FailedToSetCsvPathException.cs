/*
 * Exception with a fixed message for a CSV path given with no test.
 */
using System;

namespace CITUBackend.Exceptions;

public class FailedToSetCsvPathException : Exception
{
    public FailedToSetCsvPathException() : base("Failed to set Csv path - no test is running.")
    {

    }
}
