/*
 * Exception thrown when a native command reports an error message, and it carries that message.
 */
using System;

namespace XvtCommandsDotNetWrapper
{
    public class DeviceCommandFailedException : Exception
    {
        public DeviceCommandFailedException(string msg) : base(msg) {}
    }
}
