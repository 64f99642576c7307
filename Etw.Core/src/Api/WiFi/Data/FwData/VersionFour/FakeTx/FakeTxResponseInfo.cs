/*
 * Holds a record tagged TriggerEventType 112 with 4; it reads nothing beyond what GenericInfo's
 * constructor handles.
 */
using Etw.Core.Api.WiFi.Data.FwData.General;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;
using Logger.Core;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionFour.FakeTx
{
    [TriggerEventType(112, 4)]
    public class FakeTxResponseInfo : GenericInfo
    {
        internal FakeTxResponseInfo(byte[] arr) : base(arr)
        {

        }
    }
}
