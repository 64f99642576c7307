/*
 * Copies an existing header's write, base, wraps and size values into a new instance whose
 * ToString prints a single CONTINUES line with the three pointers in eight-digit hex.
 */
using Evdaren.Data.Dbg;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionFour.Dbg
{
    public class DbgmContinuesHeaderData : DbgmHeaderData
    {
        internal DbgmContinuesHeaderData(DbgmHeaderData headerData)
            : base(headerData.DbgWritePointer, headerData.DbgBasePointer, headerData.DbgWrapsCount, headerData.BufferSize, headerData.DbgWritePointer,0, 1)
        {
        }

        public override string ToString() =>
            string.Format("CONTINUES wrPtr = 0x{0:X8} , basePtr = 0x{1:X8} , wrapsCnt = 0x{2:X8}", DbgWritePointer, DbgBasePointer, DbgWrapsCount);
    }
}
