/*
 * Attribute carrying a settable Name string, allowed on enum types and on fields.
 */
using System;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionFour.DeviceMemory
{
    [AttributeUsage(AttributeTargets.Enum | AttributeTargets.Field )]
    class MemoryTypeNameAttribute : Attribute
    {
        public string Name { get; set; }
    }
}
