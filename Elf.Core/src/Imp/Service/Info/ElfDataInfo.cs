/*
 * Holds two address pairs as Tuple<uint, uint>, settable only inside the assembly and read through
 * IElfDataInfo.
 */
using System;
using Elf.Core.API.Info;

namespace Elf.Core.Imp.Service.Info
{
    internal class ElfDataInfo : IElfDataInfo
    {
        #region IElfDataInfo Members

        public Tuple<uint, uint> VirtualDataAddressInfo { get; internal set; }

        public Tuple<uint, uint> DataAddressInfo { get; internal set; }

        #endregion
    }
}
