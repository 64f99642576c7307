/*
 * Reuses GenericDebugEventInfo's buffer constructor unchanged and adds no fields; it is tagged
 * with EventType 114 and 4.
 */
using Etw.Core.Api.Buffer;
using Etw.Core.Api.WiFi.Data.FwData.General.Attributes;
using Logger.Core;

namespace Etw.Core.Api.WiFi.Data.FwData.VersionFour.GenericDebug
{
    [EventType(114, 4)]
    public class GenericContinuesDebugEventInfo : GenericDebugEventInfo
    {
        public GenericContinuesDebugEventInfo(IEtwBuffer buffer) : base(buffer)
        {
        }
    }

    

}
