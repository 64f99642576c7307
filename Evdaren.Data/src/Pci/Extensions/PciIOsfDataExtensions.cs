using System;
using System.Collections.Generic;
using System.Linq;
using Evdaren.Data.Pci.Data;
using Evdaren.Data.Pci.Data.Ver0;
using Evdaren.Data.Pci.Data.Ver1;
using Evdaren.Data.Pci.Data.Ver2;

namespace Evdaren.Data.Pci.Extensions
{
    public static class PciIOsfDataExtensions
    {
        /// <summary>
        /// Keyed by the requested interface type. CastAs rejects any type that is not listed here.
        /// </summary>
        private static readonly Dictionary<Type, Func<PciIOsfDataReader, IPciIOsfDataStruct>> Readers =
            new Dictionary<Type, Func<PciIOsfDataReader, IPciIOsfDataStruct>>
            {
                { typeof(IPciIOsfDataStructVer0), reader => new PciIOsfDataStructVer0(reader) },
                { typeof(IPciIOsfDataStructVer1), reader => new PciIOsfDataStructVer1(reader) },
                { typeof(IPciIOsfDataStructVer2), reader => new PciIOsfDataStructVer2(reader) }
            };

        /// <summary>
        /// Reads the raw configuration bytes as the structure of the given version.
        /// </summary>
        public static TPciIOsfType CastAs<TPciIOsfType>(this IPciIOsfData pciIOsfData) where TPciIOsfType : IPciIOsfDataStruct
        {
            if (!Readers.TryGetValue(typeof(TPciIOsfType), out var read))
            {
                throw new NotSupportedException($"{typeof(TPciIOsfType).Name} is not a known PCI structure version");
            }

            // Null data reads as empty, so every field becomes zero instead of throwing. The cast
            // holds because each reader builds a class that implements its key.
            return (TPciIOsfType)read(new PciIOsfDataReader(pciIOsfData.Data?.ToArray() ?? Array.Empty<byte>()));
        }
    }
}
