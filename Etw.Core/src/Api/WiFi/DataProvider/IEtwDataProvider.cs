/*
 * Exposes events grouped first by GenericDebugEventInfo and then by an integer key, and each group
 * holds GenericInfo items.
 */
using Etw.Core.Api.WiFi.Data.FwData.General;
using Etw.Core.Api.WiFi.Data.FwData.VersionFour.GenericDebug;
using System.Collections.Generic;

namespace Etw.Core.Api.WiFi.DataProvider
{
    public interface IEtwDataProvider
    {
        IDictionary<GenericDebugEventInfo, IDictionary<int, IEnumerable<GenericInfo>>> GetAllEvents();
    }
}
