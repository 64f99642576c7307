/*
 * Parses exactly as BssMissedBeaconsInfo; it differs only in its TriggerEventType tag, 109 with 4.
 */
using Etw.Core.Api.WiFi.Data.FwData.General;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;
using Logger.Core;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionFour.MissedBeacons
{
    [TriggerEventType(109, 4)]
    public class P2PClientMissedBeaconsInfo : BssMissedBeaconsInfo
    {
        public P2PClientMissedBeaconsInfo(byte[] arr) : base(arr)
        {
        }
    }
}
