/*
 * Exception with a fixed message for a start refused while a test runs.
 */
using System;

namespace CITUBackend.Exceptions;

public class TestAlreadyRunningException : Exception
{
    public TestAlreadyRunningException() : base("Failed to start test since an existing test is running")
    {

    }
}
