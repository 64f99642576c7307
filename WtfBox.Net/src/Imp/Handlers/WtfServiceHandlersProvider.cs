using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Wtf.Net.Imp.ErrorHandle;
using Wtf.Net.Imp.Native;
using Wtf.Net.Imp.Native.Data;
using Wtf.Net.Imp.Native.Defs;
using Wtf.Net.Imp.Utility;
using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Attributes;
using WtfPlugin.Net.Api.Service.Events.Subscriber.Attributes;
using WtfPlugin.Net.Api.Service.Logger;

namespace Wtf.Net.Imp.Handlers
{
    /// <summary>
    /// Builds, for one service instance, the named callbacks that the native host calls. Every
    /// callback captures the instance and the logger, so they live as long as the callbacks do.
    /// </summary>
    internal class WtfServiceHandlersProvider : IWtfServiceHandlersProvider
    {
        private readonly ILogger m_Logger;

        internal WtfServiceHandlersProvider(ILogger logger)
        {
            m_Logger = logger;
        }

        internal static IWtfServiceHandlersProvider CreateNew(ILogger logger)
        {
            return new WtfServiceHandlersProvider(logger);
        }


        /// <summary>
        /// GetWtfServiceName runs first, so a null service or a type without the binding attribute
        /// throws before any callbacks are built.
        /// </summary>
        public NativeActorData GetNativeActorDataFromWtfService(IWtfService wtfService)
        {
            var actorNameStr = GetWtfServiceName(wtfService);
            var invokeVoidReturnAndVoidParamCallBacks = GetVoidReturnAndVoidParamCallBackFromService(wtfService);
            var invokeCallBacks = GetCallBackTuplesFromService(wtfService);
            var invokeVoidReturnCallBacks = GetVoidReturnCallBackTuplesFromService(wtfService);
            var invokeVoidParamCallBacks = GetVoidParamCallBacksTuplesFromService(wtfService);
            var eventsInvokeCallBacks = GetEventCallBackTuplesFromService(wtfService);
            var eventsInvokeVoidReturnCallBacks = GetEventsVoidReturnCallBackTuplesFromService(wtfService);
            var actorBindingData = new NativeActorData
            {
                ActorName = actorNameStr,
                InvokeVoidReturnAndVoidParamCallBacks = invokeVoidReturnAndVoidParamCallBacks,
                InvokeCallBacks = invokeCallBacks,
                InvokeVoidReturnCallBacks = invokeVoidReturnCallBacks,
                InvokeVoidParamCallBacks = invokeVoidParamCallBacks,
                EventsInvokeCallBacks = eventsInvokeCallBacks,
                EventsInvokeVoidReturnCallBacks = eventsInvokeVoidReturnCallBacks
            };
            return actorBindingData;
        }


        /// <summary>
        /// Each Get...FromService method takes one slice of the marked methods, split by parameter
        /// count (0 or 1) and void or non-void return. A method with two or more parameters matches
        /// no slice and is never registered.
        /// </summary>
        internal IEnumerable<Tuple<string, InvokeVoidParamCallBack>> GetVoidParamCallBacksTuplesFromService(
            IWtfService wtfService)
        {
            var methodsMappedWithEndPoints =
                GetAllServiceInvokeMethodMappedMethods<ServiceEndPointUrlAttribute>(wtfService)
                    .Where(methodInfo =>
                    {
                        var @params = methodInfo.GetParameters();
                        return @params.Length == 0 && methodInfo.ReturnType != typeof(void);
                    });

            if (!methodsMappedWithEndPoints.Any())
                return Enumerable.Empty<Tuple<string, InvokeVoidParamCallBack>>();

            var invokeVoidParamCallBacks = new List<Tuple<string, InvokeVoidParamCallBack>>();
            foreach (var methodInfo in methodsMappedWithEndPoints)
            {
                // Each closure captures its own methodInfo, because the foreach variable is fresh
                // on every iteration in C# 5 and later.
                InvokeVoidParamCallBack invokeCallBack = (ref NativeCallBackData callBackData) =>
                    InvokeVoidParamCallBack(wtfService, methodInfo, ref callBackData, m_Logger);
                // The key is taken from the attribute as written. Duplicate URLs are not detected
                // here, so two methods with the same URL produce two tuples with the same key.
                var endPointUrl = methodInfo.GetCustomAttribute<ServiceEndPointUrlAttribute>().EndPointUrl;
                invokeVoidParamCallBacks.Add(Tuple.Create(endPointUrl, invokeCallBack));
            }

            return invokeVoidParamCallBacks;
        }

        internal IEnumerable<Tuple<string, InvokeVoidReturnAndVoidParamCallBack>>
            GetVoidReturnAndVoidParamCallBackFromService(IWtfService wtfService)
        {
            var methodsMappedWithEndPoints =
                GetAllServiceInvokeMethodMappedMethods<ServiceEndPointUrlAttribute>(wtfService)
                    .Where(methodInfo =>
                    {
                        var @params = methodInfo.GetParameters();
                        return @params.Length == 0 && methodInfo.ReturnType == typeof(void);
                    });

            if (!methodsMappedWithEndPoints.Any())
                return Enumerable.Empty<Tuple<string, InvokeVoidReturnAndVoidParamCallBack>>();

            var invokeVoidReturnAndVoidParamCallBacks =
                new List<Tuple<string, InvokeVoidReturnAndVoidParamCallBack>>();
            foreach (var methodInfo in methodsMappedWithEndPoints)
            {
                InvokeVoidReturnAndVoidParamCallBack invokeCallBack = (ref NativeCallBackData callBackData) =>
                    InvokeVoidReturnAndVoidParamCallBack(wtfService, methodInfo, ref callBackData, m_Logger);
                var endPointUrl = methodInfo.GetCustomAttribute<ServiceEndPointUrlAttribute>().EndPointUrl;
                invokeVoidReturnAndVoidParamCallBacks.Add(Tuple.Create(endPointUrl, invokeCallBack));
            }

            return invokeVoidReturnAndVoidParamCallBacks;
        }

        internal IEnumerable<Tuple<string, InvokeVoidReturnCallBack>>
            GetVoidReturnCallBackTuplesFromService(IWtfService wtfService)
        {
            var methodsMappedWithEndPoints =
                GetAllServiceInvokeMethodMappedMethods<ServiceEndPointUrlAttribute>(wtfService)
                    .Where(methodInfo => methodInfo.GetParameters().Length == 1 && methodInfo.ReturnType == typeof(void));

            if (!methodsMappedWithEndPoints.Any())
                return Enumerable.Empty<Tuple<string, InvokeVoidReturnCallBack>>();

            var invokeVoidReturnCallBacks = new List<Tuple<string, InvokeVoidReturnCallBack>>();
            foreach (var methodInfo in methodsMappedWithEndPoints)
            {
                InvokeVoidReturnCallBack invokeCallBack = (string data, ref NativeCallBackData callBackData) =>
                    InvokeVoidReturnCallBack(data, wtfService, methodInfo, ref callBackData, m_Logger);
                var endPointUrl = methodInfo.GetCustomAttribute<ServiceEndPointUrlAttribute>().EndPointUrl;
                invokeVoidReturnCallBacks.Add(Tuple.Create(endPointUrl, invokeCallBack));
            }

            return invokeVoidReturnCallBacks;
        }

        internal IEnumerable<Tuple<string, InvokeVoidReturnCallBack>>
            GetEventsVoidReturnCallBackTuplesFromService(IWtfService wtfService)
        {
            // Subscribers are keyed by channel name rather than endpoint URL but share the same
            // invoke path as void-return endpoints.
            var subscribers =
                GetAllServiceInvokeMethodMappedMethods<SubscribeChannelAttribute>(wtfService)
                    .Where(methodInfo => methodInfo.GetParameters().Length == 1 && methodInfo.ReturnType == typeof(void));

            if (!subscribers.Any())
                return Enumerable.Empty<Tuple<string, InvokeVoidReturnCallBack>>();

            var eventsInvokeVoidReturnCallBacks = new List<Tuple<string, InvokeVoidReturnCallBack>>();
            foreach (var methodInfo in subscribers)
            {
                InvokeVoidReturnCallBack invokeCallBack = (string data, ref NativeCallBackData callBackData) =>
                    InvokeVoidReturnCallBack(data, wtfService, methodInfo, ref callBackData, m_Logger);
                var endPointUrl = methodInfo.GetCustomAttribute<SubscribeChannelAttribute>().ChannelName;
                eventsInvokeVoidReturnCallBacks.Add(Tuple.Create(endPointUrl, invokeCallBack));
            }

            return eventsInvokeVoidReturnCallBacks;
        }

        internal IEnumerable<Tuple<string, InvokeCallBack>> GetCallBackTuplesFromService(IWtfService wtfService)
        {
            var methodsMappedWithEndPoints =
                GetAllServiceInvokeMethodMappedMethods<ServiceEndPointUrlAttribute>(wtfService)
                    .Where(methodInfo => methodInfo.GetParameters().Length == 1 && methodInfo.ReturnType != typeof(void));
            if (!methodsMappedWithEndPoints.Any())
                return Enumerable.Empty<Tuple<string, InvokeCallBack>>();

            var invokeCallBacks = new List<Tuple<string, InvokeCallBack>>();
            foreach (var methodInfo in methodsMappedWithEndPoints)
            {
                InvokeCallBack invokeCallBack = (string data, ref NativeCallBackData callBackData) =>
                    InvokeReturnCallBack(data, wtfService, methodInfo, ref callBackData, m_Logger);
                var endPointUrl = methodInfo.GetCustomAttribute<ServiceEndPointUrlAttribute>().EndPointUrl;
                invokeCallBacks.Add(Tuple.Create(endPointUrl, invokeCallBack));
            }

            return invokeCallBacks;
        }

        internal IEnumerable<Tuple<string, InvokeCallBack>> GetEventCallBackTuplesFromService(IWtfService wtfService)
        {
            var methodsMappedWithEndPoints =
                GetAllServiceInvokeMethodMappedMethods<SubscribeChannelAttribute>(wtfService)
                    .Where(methodInfo => methodInfo.GetParameters().Length == 1 && methodInfo.ReturnType != typeof(void));
            if (!methodsMappedWithEndPoints.Any())
                return Enumerable.Empty<Tuple<string, InvokeCallBack>>();

            var invokeCallBacks = new List<Tuple<string, InvokeCallBack>>();
            foreach (var methodInfo in methodsMappedWithEndPoints)
            {
                InvokeCallBack invokeCallBack = (string data, ref NativeCallBackData callBackData) =>
                    InvokeReturnCallBack(data, wtfService, methodInfo, ref callBackData, m_Logger);
                var endPointUrl = methodInfo.GetCustomAttribute<SubscribeChannelAttribute>().ChannelName;
                invokeCallBacks.Add(Tuple.Create(endPointUrl, invokeCallBack));
            }

            return invokeCallBacks;
        }


        internal string GetWtfServiceName(IWtfService wtfService)
        {
            // Both checks throw ArgumentException. A type without ServiceBindingAttribute on
            // itself, with inherited attributes ignored because of the false flag, cannot be
            // bound.
            ErrorHandleImp.ThrowIfNull<IWtfService, ArgumentException>(wtfService, "Wtf service can not be null");
            var type = wtfService.GetType();
            var serviceNameAttribute =
                type.GetCustomAttribute<ServiceBindingAttribute>(false);
            ErrorHandleImp.ThrowIfNull<ServiceBindingAttribute, ArgumentException>(serviceNameAttribute,
                $"ServiceNameAttribute is missing on Type {type}.");
            return serviceNameAttribute.ServiceName;
        }

        /// <summary>
        /// Collects the instance methods, public and non-public, that carry the given attribute.
        /// The results feed both endpoint and channel registration, so a method carrying both
        /// attributes is registered under both keys.
        /// </summary>
        private IEnumerable<MethodInfo> GetAllServiceInvokeMethodMappedMethods<TWtfServiceAttributeType>(
            IWtfService wtfService) where TWtfServiceAttributeType : Attribute
        {
            var type = wtfService.GetType();
            var instanceMethods =
                type.GetMethods(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
            return instanceMethods.Where(method => method.GetCustomAttribute<TWtfServiceAttributeType>() != null);
        }


        /// <summary>
        /// On runtimes that honour these attributes, corrupted-state exceptions can also reach the
        /// catch in ExecuteSafe instead of ending the process.
        /// </summary>
        [SecurityCritical]
        [HandleProcessCorruptedStateExceptions]
        private static void InvokeVoidParamCallBack(IWtfService wtfService,
            MethodInfo methodInfo, ref NativeCallBackData callBackData, ILogger logger)
        {
            // Lambdas cannot capture a ref parameter, so the struct is copied into a local, passed
            // by ref to ExecuteSafe and copied back below; without the copy back the host would
            // never see the result.
            var nativeCallBackData = callBackData;
            ExecuteSafe(() =>
                {
                    const BindingFlags invokeFlags = BindingFlags.Instance | BindingFlags.Public |
                                                     BindingFlags.NonPublic | BindingFlags.InvokeMethod;
                    // Methods whose name ends in "_q" run without debug logging; the other steps
                    // are the same for them.
                    var isPropertyGet = methodInfo.Name[methodInfo.Name.Length - 1] == 'q' &&
                                        methodInfo.Name[methodInfo.Name.Length - 2] == '_';
                    if (!isPropertyGet)
                        logger?.Debug($"Invoking {methodInfo} on {wtfService}...");
                    // No arguments are passed because this path only receives methods with zero
                    // parameters and a non-void return.
                    var dataObject = methodInfo.Invoke(wtfService, invokeFlags, null, null,
                        System.Globalization.CultureInfo.CurrentCulture);
                    // Converting the result happens inside the guarded action, so a serialization
                    // failure or an awaited task that throws is reported as an error rather than
                    // escaping to the host.
                    var retData = ReturnData(dataObject, methodInfo);
                    if (!isPropertyGet)
                        logger?.Debug($"Successfully Invoked {methodInfo} on {wtfService}.");
                    // Passed is set only after the method and the conversion both succeed; on any
                    // exception ExecuteSafe sets it to false.
                    nativeCallBackData.Passed = true;
                    nativeCallBackData.CallBackDataOrError = retData;
                    if (!isPropertyGet)
                        logger?.Debug($"retData = {retData}");
                },
                ref nativeCallBackData, logger);
            // Both fields are copied back, because ExecuteSafe may have overwritten them with the
            // error text.
            callBackData.Passed = nativeCallBackData.Passed;
            callBackData.CallBackDataOrError = nativeCallBackData.CallBackDataOrError;
        }

        [SecurityCritical]
        [HandleProcessCorruptedStateExceptions]
        private static void InvokeVoidReturnAndVoidParamCallBack(
            IWtfService wtfService,
            MethodInfo methodInfo, ref NativeCallBackData callBackData, ILogger logger)
        {
            // Same copy-in/copy-out as in InvokeVoidParamCallBack, since the lambda cannot capture
            // the ref parameter.
            var nativeCallBackData = callBackData;
            ExecuteSafe(() =>
                {
                    const BindingFlags invokeFlags = BindingFlags.Instance | BindingFlags.Public |
                                                     BindingFlags.NonPublic | BindingFlags.InvokeMethod;
                    var isPropertySet = methodInfo.Name[methodInfo.Name.Length - 1] == 'q' &&
                                        methodInfo.Name[methodInfo.Name.Length - 2] == '_';
                    if (!isPropertySet)
                        logger?.Debug($"Invoking {methodInfo} on {wtfService}...");
                    methodInfo.Invoke(wtfService, invokeFlags, null, null,
                        System.Globalization.CultureInfo.CurrentCulture);
                    // CallBackDataOrError is left as the host passed it in; only Passed is set on
                    // success.
                    nativeCallBackData.Passed = true;
                    if (!isPropertySet)
                        logger?.Debug($"Successfully Invoked {methodInfo} on {wtfService}.");
                },
                ref nativeCallBackData, logger);
            callBackData.Passed = nativeCallBackData.Passed;
            callBackData.CallBackDataOrError = nativeCallBackData.CallBackDataOrError;
        }

        [SecurityCritical]
        [HandleProcessCorruptedStateExceptions]
        private static void InvokeVoidReturnCallBack(string data, IWtfService wtfService,
            MethodInfo methodInfo, ref NativeCallBackData callBackData, ILogger logger)
        {
            // Same copy-in/copy-out pattern; the lambda works on the local copy.
            var nativeCallBackData = callBackData;
            ExecuteSafe(() =>
                {
                    const BindingFlags invokeFlags = BindingFlags.Instance | BindingFlags.Public |
                                                     BindingFlags.NonPublic | BindingFlags.InvokeMethod;
                    // The filter that picked this method guarantees exactly one parameter, so
                    // First() cannot fail here.
                    var parameterInfo = methodInfo.GetParameters().First();
                    var parameterType = parameterInfo.ParameterType;
                    (var parsed, var expectedDataObject) = ParseData(data, parameterType);
                    // A failed parse throws inside the guarded action, so the host gets Passed =
                    // false and the exception text instead of the method being called.
                    if (!parsed)
                        ErrorHandleImp.Throw<JsonException>($"Invalid Data {data} for type {parameterType}.");
                    var isPropertySet = methodInfo.Name[methodInfo.Name.Length - 1] == 'q' &&
                                        methodInfo.Name[methodInfo.Name.Length - 2] == '_';
                    if (!isPropertySet)
                        logger?.Debug($"Invoking {methodInfo} on {wtfService}...");
                    methodInfo.Invoke(wtfService, invokeFlags, null, new[] { expectedDataObject },
                        System.Globalization.CultureInfo.InvariantCulture);
                    nativeCallBackData.Passed = true;
                    // An empty string, not null, marks success with no payload for a void method.
                    nativeCallBackData.CallBackDataOrError = string.Empty;
                    if (!isPropertySet)
                        logger?.Debug($"Successfully Invoked {methodInfo} on {wtfService}.");
                },
                ref nativeCallBackData, logger);
            callBackData.Passed = nativeCallBackData.Passed;
            callBackData.CallBackDataOrError = nativeCallBackData.CallBackDataOrError;
        }

        [SecurityCritical]
        [HandleProcessCorruptedStateExceptions]
        private static void InvokeReturnCallBack(string data, IWtfService wtfService, MethodInfo methodInfo,
            ref NativeCallBackData callBackData, ILogger logger)
        {
            var nativeCallBackData = callBackData;
            ExecuteSafe(() =>
                {
                    const BindingFlags invokeFlags = BindingFlags.Instance | BindingFlags.Public |
                                                     BindingFlags.NonPublic | BindingFlags.InvokeMethod;
                    // Exactly one parameter is guaranteed by the filter in
                    // GetCallBackTuplesFromService and GetEventCallBackTuplesFromService.
                    var parameterInfo = methodInfo.GetParameters().First();
                    var parameterType = parameterInfo.ParameterType;
                    (var parsed, var expectedDataObject) = ParseData(data, parameterType);
                    if (!parsed)
                        ErrorHandleImp.Throw<JsonException>($"Invalid Data {data} for type {parameterType}.");
                    var isPropertyGet = methodInfo.Name[methodInfo.Name.Length - 1] == 'q' &&
                                        methodInfo.Name[methodInfo.Name.Length - 2] == '_';
                    if (!isPropertyGet)
                        logger?.Debug($"Invoking {methodInfo} on {wtfService}...");
                    var returnObject = methodInfo.Invoke(wtfService, invokeFlags, null, new[] { expectedDataObject },
                        System.Globalization.CultureInfo.InvariantCulture);
                    // Task results are unwrapped here, so an async endpoint answers with its
                    // awaited value.
                    var returnData = ReturnData(returnObject, methodInfo);
                    if (!isPropertyGet)
                        logger?.Debug($"Successfully Invoked {methodInfo} on {wtfService}.");
                    nativeCallBackData.Passed = true;
                    nativeCallBackData.CallBackDataOrError = returnData;
                    if (!isPropertyGet)
                        logger?.Debug($"returnData = {returnData}");
                },
                ref nativeCallBackData, logger);
            callBackData.Passed = nativeCallBackData.Passed;
            callBackData.CallBackDataOrError = nativeCallBackData.CallBackDataOrError;
        }

        /// <summary>
        /// Turns a method's return value into the text sent back to the host. Primitives and
        /// strings use ToString(); anything else is JSON. For example 42 gives "42", and new { A =
        /// 1 } gives {"A":1}.
        /// </summary>
        private static string ReturnData(object dataObject, MethodInfo invokeMethod)
        {
            var retValObjType = invokeMethod.ReturnType;
            // A null return only stays null when the declared type is string; for any other type
            // the host receives ErrorHandleImp.NullMessageStr.
            if (dataObject == null)
            {
                return retValObjType == typeof(string) ? null : ErrorHandleImp.NullMessageStr;
            }

            string retData;
            // Both Task and Task<T> are detected by the runtime object, but the branch below uses
            // the declared return type to decide whether a result exists.
            if (dataObject is Task dataObjectTask)
            {
                if (invokeMethod.ReturnType.IsGenericType)
                {
                    // The awaiter is reached through reflection because T is only known at run
                    // time. GetResult blocks until the task finishes and rethrows its failure,
                    // which ExecuteSafe then reports.
                    var getAwaiterMethodInfo = dataObjectTask.GetType().GetMethod("GetAwaiter");
                    const BindingFlags invokeFlags = BindingFlags.Instance | BindingFlags.Public |
                                                     BindingFlags.NonPublic | BindingFlags.InvokeMethod;
                    var awaiterObject = getAwaiterMethodInfo.Invoke(dataObject, invokeFlags, null, null,
                        System.Globalization.CultureInfo.InvariantCulture);
                    var getResultMethodInfo = awaiterObject.GetType().GetMethod("GetResult");
                    dataObject = getResultMethodInfo.Invoke(awaiterObject, invokeFlags, null, null,
                        System.Globalization.CultureInfo.InvariantCulture);
                    // The type is taken from the actual result rather than the declared T, so a
                    // string or primitive result inside a Task<object> is still sent back as plain
                    // text. A null result is sent as ErrorHandleImp.NullMessageStr.
                    retValObjType = dataObject?.GetType();
                    retData = dataObject == null ? ErrorHandleImp.NullMessageStr : ReturnRetData();
                }
                else
                {
                    // A non-generic Task is not awaited here; the call returns an empty string
                    // without waiting for the task to finish.
                    dataObjectTask.ConfigureAwait(false);
                    retData = string.Empty;
                }
            }
            else
            {
                retData = ReturnRetData();
            }

            return retData;

            // This local function reads dataObject and retValObjType at the point it is called, so
            // it sees the unwrapped task result.
            string ReturnRetData()
            {
                return (retValObjType.IsPrimitive || retValObjType == typeof(string))
                    ? dataObject.ToString()
                    : JsonConvert.SerializeObject(dataObject);
            }
        }

        /// <summary>
        /// Returns (false, null) for null or empty input unless the target type is string. A string
        /// target accepts empty input. A string target gets the raw text unchanged, a primitive one
        /// the text converted as WtfDataConverter reads it, and every other type is deserialized
        /// from JSON; both may throw and are then caught by the caller's ExecuteSafe.
        /// </summary>
        private static (bool, object) ParseData(string data, Type returnType)
        {
            if (string.IsNullOrEmpty(data) && returnType != typeof(string))
                return (false, null);

            if (returnType.IsPrimitive || returnType == typeof(string))
                return (true, returnType.IsPrimitive
                    ? Convert.ChangeType(data, returnType, System.Globalization.CultureInfo.InvariantCulture)
                    : data);
            return (true, JsonConvert.DeserializeObject(data, returnType));
        }

        /// <summary>
        /// Every callback runs through here, so no exception, including one thrown by the invoked
        /// method and wrapped by reflection, reaches the native host. On failure Passed is false
        /// and the error field holds the full exception text, including the stack trace.
        /// </summary>
        private static void ExecuteSafe(Action action, ref NativeCallBackData callBackData, ILogger logger)
        {
            try
            {
                action.Invoke();
            }
            catch (Exception ex)
            {
                logger?.Error(ex);
                callBackData.Passed = false;
                callBackData.CallBackDataOrError = ex.ToString();
            }
        }
    }
}
