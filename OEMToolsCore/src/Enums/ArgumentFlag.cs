/*
 * Pairs each built-in command flag with its command-line spelling, kept in the member's
 * Description attribute.
 */
using System.ComponentModel;

namespace OEMToolsCore.Enums
{
    public enum ArgumentFlag
    {
        [Description("-getDeviceState")]
        GetDeviceState,
        [Description("-about")]
        About,
        [Description("-connectBin")]
        Connect,
        [Description("-disconnectBin")]
        Disconnect
    }
}
