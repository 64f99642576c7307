/*
 * Version-five debug header that hands the current pointers to DbgmHeaderData and also keeps the
 * previous wraps count and write pointer, which ToString appends in eight-digit hex.
 */
using Evdaren.Data.Dbg;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionFive.Dbg
{
    public class DbgmHeaderDataVersionFive : DbgmHeaderData
    {
        /// <summary>
        /// The base arguments follow the same order DumpDbgInfo uses: the write pointer appears
        /// again after the buffer size, followed by 0 and 1.
        /// </summary>
        internal DbgmHeaderDataVersionFive(int dbgWritePointer, int dbgBasePointer, int dbgWrapsCount, int prevDbgWrapsCount, int prevDbgWritePointer, int bufferSize)
            : base (dbgWritePointer, dbgBasePointer, dbgWrapsCount, bufferSize, dbgWritePointer, 0, 1)
        {
            PrevDbgWrapsCount = prevDbgWrapsCount;
            PrevDbgWritePointer = prevDbgWritePointer;
        }

        public int PrevDbgWrapsCount { get; }

        public int PrevDbgWritePointer { get; }

        public override string ToString() =>
            string.Format("{0}, prevWrapsCnt = 0x{1:X8}, prevWrPtr = 0x{2:X8}", base.ToString(), PrevDbgWrapsCount, PrevDbgWritePointer);
    }
}
