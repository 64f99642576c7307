/*
 * Declares the provider call that returns parsed events grouped per generic debug event, then by
 * an integer key.
 */
using System.Collections.Generic;    
using Etw.Core.Api.BT.Data.FwData.BTVersionOne.GenericDebug;
using Etw.Core.Api.BT.Data.FwData.General;

namespace Etw.Core.Api.BT.DataProvider
{
    public interface IEtwDataProvider
    {
        IDictionary<GenericDebugEventInfo, IDictionary<int, IEnumerable<GenericInfo>>> GetAllEvents();
    }
}
