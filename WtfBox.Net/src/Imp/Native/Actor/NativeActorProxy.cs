using System;
using System.Collections.Generic;
using Wtf.Net.Adapter;
using Wtf.Net.Imp.Context;
using Wtf.Net.Imp.ErrorHandle;
using Wtf.Net.Imp.Handlers;
using Wtf.Net.Imp.Native.Data;
using Wtf.Net.Imp.Native.Defs;
using Wtf.Net.Imp.Provider;
using Wtf.Net.Imp.Utility;
using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Container;
using WtfPlugin.Net.Api.Service.Events.Publisher;
using WtfPlugin.Net.Api.Service.Events.Publisher.Data;
using WtfPlugin.Net.Api.Service.Events.Subscriber;
using WtfPlugin.Net.Api.Service.Logger;

namespace Wtf.Net.Imp.Native.Actor
{
    /// <summary>
    /// Binds one service to the runtime: hands it its context, registers its endpoint and channel
    /// callbacks as an actor named after its ServiceBinding, and publishes and subscribes for it.
    /// </summary>
    internal class NativeActorProxy : INativeActorProxy
    {
        /// <summary>
        /// A named delegate is needed because Func and Action cannot take a ref parameter.
        /// </summary>
        private delegate void CallBackInvoker(string data, ref NativeCallBackData callBackData);

        private readonly IntPtr m_WtfNativeHandle;
        private readonly IWtfService m_WtfService;
        private readonly ILogger m_Logger;
        private readonly string m_ActorName;

        /// <summary>
        /// Keeps the callbacks referenced while the runtime holds them.
        /// </summary>
        private NativeActorData m_NativeActorData;

        /// <summary>
        /// Handed to the service when its actor is deployed, so its OnServiceBind can call the
        /// services deployed ahead of it.
        /// </summary>
        private ServiceContext m_ServiceContext;

        internal static INativeActorProxy CreateNew(IntPtr wtfNativeHandle, IWtfService wtfService, ILogger logger,
            IWtfServiceContainer wtfServiceContainer)
        {
            ErrorHandleImp.ThrowIfInvalidHandle<ArgumentException>(wtfNativeHandle, "Wtf native handle is invalid");
            var actorName = new WtfServiceHandlersProvider(logger).GetWtfServiceName(wtfService);
            var actorProxy = new NativeActorProxy(wtfNativeHandle, wtfService, logger, actorName);
            // The context is set after construction because the proxy itself serves as its
            // Publisher and Subscriber.
            actorProxy.m_ServiceContext = new ServiceContext
            {
                Logger = logger,
                ServiceProvider = new WtfServiceProvider(wtfNativeHandle),
                Publisher = actorProxy,
                Subscriber = actorProxy,
                ServiceContainer = wtfServiceContainer
            };
            return actorProxy;
        }

        private NativeActorProxy(IntPtr wtfNativeHandle, IWtfService wtfService, ILogger logger, string actorName)
        {
            m_WtfNativeHandle = wtfNativeHandle;
            m_WtfService = wtfService;
            m_Logger = logger;
            m_ActorName = actorName;
        }

        public void DeployWtfService()
        {
            // The service binds before its actor is registered, so its own endpoints cannot yet be
            // reached while it binds.
            m_WtfService.OnServiceBind(m_ServiceContext);
            m_NativeActorData = WtfServiceHandlersProvider.CreateNew(m_Logger).GetNativeActorDataFromWtfService(m_WtfService);
            // Keys are endpoint URLs. A URL found in more than one list keeps the callback of the
            // last loop, so void-return callbacks win over invoke, void-param and void-void ones.
            var endPoints = new Dictionary<string, WtfCallBack>();
            foreach (var callBack in m_NativeActorData.InvokeVoidReturnAndVoidParamCallBacks)
                endPoints[callBack.Item1] = ToWtfCallBack((string data, ref NativeCallBackData callBackData) => callBack.Item2(ref callBackData));
            foreach (var callBack in m_NativeActorData.InvokeVoidParamCallBacks)
                endPoints[callBack.Item1] = ToWtfCallBack((string data, ref NativeCallBackData callBackData) => callBack.Item2(ref callBackData));
            foreach (var callBack in m_NativeActorData.InvokeCallBacks)
                endPoints[callBack.Item1] = ToWtfCallBack((string data, ref NativeCallBackData callBackData) => callBack.Item2(data, ref callBackData));
            foreach (var callBack in m_NativeActorData.InvokeVoidReturnCallBacks)
                endPoints[callBack.Item1] = ToWtfCallBack((string data, ref NativeCallBackData callBackData) => callBack.Item2(data, ref callBackData));
            // On failure this throws before any channel is subscribed, so a failed actor gets no
            // event callbacks.
            if (!WtfNativeAdapter.RegisterActor(m_WtfNativeHandle, m_NativeActorData.ActorName, endPoints))
                ErrorHandleImp.Throw<InvalidOperationException>($"Actor {m_NativeActorData.ActorName} could not be registered.");

            // Channel callbacks are subscribed only once the actor is registered under
            // m_ActorName.
            foreach (var callBack in m_NativeActorData.EventsInvokeCallBacks)
                WtfNativeAdapter.Subscribe(m_WtfNativeHandle, m_ActorName, callBack.Item1,
                    ToWtfCallBack((string data, ref NativeCallBackData callBackData) => callBack.Item2(data, ref callBackData)));
            foreach (var callBack in m_NativeActorData.EventsInvokeVoidReturnCallBacks)
                WtfNativeAdapter.Subscribe(m_WtfNativeHandle, m_ActorName, callBack.Item1,
                    ToWtfCallBack((string data, ref NativeCallBackData callBackData) => callBack.Item2(data, ref callBackData)));
            m_Logger?.Info($"Deployed {m_ActorName}.");
        }

        public IPublisher PublishEvent<TData>(PublishEventData<TData> publishEventData) where TData : class
        {
            WtfNativeAdapter.Publish(m_WtfNativeHandle, publishEventData.EventChannelName,
                WtfDataConverter.ToText(publishEventData.Data));
            return this;
        }

        public ISubscriber SubscribeToEvent<TData>(string eventChannelName, Action<TData> callBack) where TData : class
        {
            WtfNativeAdapter.Subscribe(m_WtfNativeHandle, m_ActorName, eventChannelName, (string data, out string result) =>
            {
                // On success the runtime gets an empty result. On failure it gets the exception
                // text and false.
                result = string.Empty;
                try
                {
                    callBack(WtfDataConverter.FromText<TData>(data));
                    return true;
                }
                catch (Exception ex)
                {
                    result = ex.ToString();
                    return false;
                }
            });
            return this;
        }

        public ISubscriber UnSubscribeFromEvent(string eventChannelName)
        {
            WtfNativeAdapter.Unsubscribe(m_WtfNativeHandle, m_ActorName, eventChannelName);
            return this;
        }

        public void Dispose()
        {
            // The callback data is released only after the runtime has been told to drop the
            // actor.
            WtfNativeAdapter.UnregisterActor(m_WtfNativeHandle, m_ActorName);
            m_NativeActorData = null;
        }

        /// <summary>
        /// Each call gets a fresh NativeCallBackData, so no result or error carries over between
        /// calls. Passed becomes the return value and CallBackDataOrError becomes the result.
        /// </summary>
        private static WtfCallBack ToWtfCallBack(CallBackInvoker invoker) => (string data, out string result) =>
        {
            var callBackData = new NativeCallBackData();
            invoker(data, ref callBackData);
            result = callBackData.CallBackDataOrError;
            return callBackData.Passed;
        };
    }
}
