/*
 * Holds the memory type, address and size of a device memory dump and renders them as three lines,
 * with the address and size in eight-digit hex.
 */
using System;
using System.Reflection;
using System.Text;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionFour.DeviceMemory
{
    public class DeviceMemoryHeader
    {
        internal DeviceMemoryHeader(int memoryType, int memoryAddress, int memorySize)
        {
            // The cast accepts any integer, including one that matches no named MemoryType member.
            MemoryType = (MemoryType) memoryType;
            MemoryAddress = memoryAddress;
            MemorySize = memorySize;
        }

        public MemoryType MemoryType { get; }

        internal int MemoryAddress { get; }

        public int MemorySize { get; set; }

        public override string ToString()
        {
            var sb = new StringBuilder();
            // The display name is read from the MemoryTypeNameAttribute on the enum member whose
            // name matches the value, so the value must be a named member that carries that
            // attribute.
            sb.AppendFormat("MemoryType={0}{1}", typeof(MemoryType).GetMember(MemoryType.ToString())[0].GetCustomAttribute<MemoryTypeNameAttribute>().Name, Environment.NewLine);
            sb.AppendFormat("Address=0x{0:X8}{1}", MemoryAddress, Environment.NewLine);
            sb.AppendFormat("Size=0x{0:X8}",MemorySize);
            return sb.ToString();
        }
    }
}
