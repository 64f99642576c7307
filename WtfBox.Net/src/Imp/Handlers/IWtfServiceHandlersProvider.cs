/*
 * Contract for turning a service into a NativeActorData value.
 */
using Wtf.Net.Imp.Native.Data;
using WtfPlugin.Net.Api.Service;

namespace Wtf.Net.Imp.Handlers
{
    internal interface IWtfServiceHandlersProvider
    {
        NativeActorData GetNativeActorDataFromWtfService(IWtfService wtfService);
    }
}
