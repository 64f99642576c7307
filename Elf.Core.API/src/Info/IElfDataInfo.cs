/*
 * Exposes two address pairs, a virtual one and a plain one, as tuples.
 */
using System;

namespace Elf.Core.API.Info
{
    public interface IElfDataInfo
    {
        Tuple<uint, uint> VirtualDataAddressInfo { get; }

        Tuple<uint, uint> DataAddressInfo { get; }
    }
}
