/*
 * Exception whose message names the requested test type that has no test to build.
 */
using System;
using CituInfra.Enums;

namespace CITUBackend.Exceptions;

public class TestTypeNotSupportedException : Exception
{
    public TestTypeNotSupportedException(TestType testType) : base($"Test mode is not supported: {testType}.")
    { }
}
