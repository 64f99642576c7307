/*
 * Exposes a debug dump's header, raw payload bytes and continuation flag.
 */
using Evdaren.Data.Dbg;

namespace Etw.Core.Api
{
    public interface IDumpDbgInfo
    {
        DbgmHeaderData HeaderData { get; }

        byte[] Buffer { get; }

        bool IsContinues { get; }
    }
}
