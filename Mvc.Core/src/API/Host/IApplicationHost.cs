/*
 * Lets callers run a function on the main UI thread and get its result back.
 */
using System;

namespace Mvc.Core.API.Host
{
    public interface IApplicationHost
    {
        TType InvokeOnMainUiThread<TType>(Func<TType> invokeFunc) where TType : class;
    }
}
