using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Evdaren.Data.Memory;

namespace Evdaren.Data.ErrorTable.Provider
{
    public interface IFwErrorTableProvider
    {
        /// <summary>
        /// Decodes the error table bytes as layout T.
        /// </summary>
        IFwErrorTableRegionData GetErrorTable<T>(uint baseAddress, IEnumerable<byte> data) where T : IErrorTable;
    }

    public class FwErrorTableProvider : IFwErrorTableProvider
    {
        public static IFwErrorTableProvider CreateNew() => new FwErrorTableProvider();

        internal FwErrorTableProvider()
        {
        }

        /// <summary>
        /// T must have a constructor that takes one byte[], or Activator.CreateInstance throws
        /// MissingMethodException. An exception thrown inside that constructor comes back wrapped
        /// in TargetInvocationException.
        /// </summary>
        public IFwErrorTableRegionData GetErrorTable<T>(uint baseAddress, IEnumerable<byte> data) where T : IErrorTable
        {
            // The data is read into an array once, because it is both split into words and passed
            // whole to the layout.
            var bytes = data.ToArray();
            var words = new List<uint>();
            // Trailing bytes after the last whole word are left out of MemoryData: 10 bytes give 2
            // words, while the layout still receives all 10. BitConverter reads the words in the
            // machine's byte order.
            for (var i = 0; i + sizeof(uint) <= bytes.Length; i += sizeof(uint))
            {
                words.Add(BitConverter.ToUInt32(bytes, i));
            }

            // The layouts have an internal constructor that takes the table bytes.
            var errorTable = (T)Activator.CreateInstance(typeof(T), BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public,
                null, new object[] { bytes }, null);

            return new FwErrorTableRegionData
            {
                ErrorTable = errorTable,
                MemoryData = new MemoryDataEntry { Address = baseAddress, Data = words }
            };
        }
    }
}
