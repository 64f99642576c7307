using System;
using System.Collections.Generic;
using Wtf.Net.Imp.Native.Defs;

namespace Wtf.Net.Imp.Native.Data
{
    /// <summary>
    /// One service as the runtime sees it: its actor name and its callbacks keyed by endpoint URL
    /// (the Invoke... lists) or by channel name (the Events... lists).
    /// </summary>
    internal class NativeActorData
    {
        internal string ActorName { get; set; }
        internal IEnumerable<Tuple<string, InvokeVoidReturnAndVoidParamCallBack>> InvokeVoidReturnAndVoidParamCallBacks { get; set; }
        internal IEnumerable<Tuple<string, InvokeCallBack>> InvokeCallBacks { get; set; }
        internal IEnumerable<Tuple<string, InvokeVoidReturnCallBack>> InvokeVoidReturnCallBacks { get; set; }
        internal IEnumerable<Tuple<string, InvokeVoidParamCallBack>> InvokeVoidParamCallBacks { get; set; }
        internal IEnumerable<Tuple<string, InvokeCallBack>> EventsInvokeCallBacks { get; set; }
        internal IEnumerable<Tuple<string, InvokeVoidReturnCallBack>> EventsInvokeVoidReturnCallBacks { get; set; }
    }
}
