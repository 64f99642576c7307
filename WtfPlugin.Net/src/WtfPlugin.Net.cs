using System;
using System.Collections.Generic;
using System.Diagnostics;

//1. Этот пространство имен содержит сами сервисы
namespace WtfPlugin.Net.Api.Service
{
    /// <summary>
    /// IDisposable lets the host release a service when it unloads it.
    /// </summary>
    public interface IWtfService:IDisposable
    {
        /// <summary>
        /// The host calls this to hand the service its context.
        /// </summary>
        void OnServiceBind(WtfPlugin.Net.Api.Service.Context.IServiceContext serviceContext);
    }
}

//4. Этот пространство имен содержит провайдер для сервисов
namespace WtfPlugin.Net.Api.Service.Provider
{
    //Он достает сервис с таким именем
    public interface IWtfServiceProvider
    {
        /// <summary>
        /// The configuration is passed by ref because it is a struct, so the provider reads it
        /// without copying and may write back into it.
        /// </summary>
        WtfPlugin.Net.Api.Service.Proxy.IWtfServiceProxy GetService(ref WtfPlugin.Net.Api.Service.Provider.Configuration.ServiceProviderConfiguration configuration);

        /// <summary>
        /// The class constraint lets an implementation return null when no service matches the
        /// name.
        /// </summary>
        TRetType GetService<TRetType>(string serviceName)where TRetType:class;
        
    }


}

//Тут будут лежать конфиругации. Используются для связи различных проекотов
namespace WtfPlugin.Net.Api.Service.Provider.Configuration
{
    /// <summary>
    /// Being a struct, a default instance has a null ServiceName and a zero ServiceResolveTimeOut.
    /// </summary>
    public struct ServiceProviderConfiguration
    {
        public string ServiceName { get; set; }
        public TimeSpan ServiceResolveTimeOut { get; set; }
    }
}


//6. Пространство имен с атрибутами
namespace WtfPlugin.Net.Api.Service.Attributes
{
    /**
     * Атрибут для классов. Позволяет сказать системе какое имя с каким классом биндится
     */
    [AttributeUsage(AttributeTargets.Class,AllowMultiple=true)]
    public class ServiceBindingAttribute:Attribute
    {
        public String ServiceName { get; }

        public ServiceBindingAttribute(string serviceName)
        {
            ServiceName = serviceName;
        }
    }

    /**
     * Атрибут для классов и методов. Позволяет сказать системе по какому url относительно директории, которая задана конфигурацией Провайдера
     * необходимо обратиться для вызова.
     */
    [AttributeUsage((AttributeTargets.Class | AttributeTargets.Method))]
    public class ServiceEndPointUrlAttribute : Attribute
    {
        public string EndPointUrl { get; }

        public ServiceEndPointUrlAttribute(string endPointUrl)
        {
            EndPointUrl = endPointUrl;
        }
    }
}

namespace WtfPlugin.Net.Api.Service.Proxy
{
    public interface IWtfServiceProxy
    {

        /**
         * Универсальный метод вызова интерфейса сервиса
         * 
         * M: Если метод возвращает какие-либо данные, то можно вызвать
         * другу его перегрузку, которая указывает какие данные.
         */
        void Call<TMessageType>(string endPointUrl, TMessageType message);

        /// <summary>
        /// Overload for endpoints that return data; errors come back in the result rather than as
        /// exceptions.
        /// </summary>
        Data.CallReturnData<TReturnType> Call<TReturnType,TMessageType>(string endPointUrl, TMessageType message);

        /// <summary>
        /// Overload that takes the url and timeout together in CallData instead of a bare url.
        /// </summary>
        Data.CallReturnData<TReturnType> Call<TReturnType,TMessageType>(Data.CallData callData,TMessageType message);

    }
}



//Data
namespace WtfPlugin.Net.Api.Service.Proxy.Data
{
    public sealed class CallData
    {
        public string EndPointUrl { get; set; } = null;

        /// <summary>
        /// Default timeout is 30 seconds; callers that leave CallData untouched get this value.
        /// </summary>
        public TimeSpan CallTimeOut { get; set; } = TimeSpan.FromSeconds(30d);

    }

    /// <summary>
    /// Read HasError before Data, because Data stays at its type default unless it is set.
    /// </summary>
    public sealed class CallReturnData<TReturnDataType>
    {
        //В случае если результат null, то вызов либо завершился ошибкой, либо у метода нет возвращаемого значения.
        public bool HasError { get; set; }

        public string ErrorMessage { get; set; }

        public TReturnDataType Data
        {
            get;set;
        } = default(TReturnDataType);


    }
}


//7. Пространство имен Context - обертка над провайдером который нужен для работы самих сервисов
namespace WtfPlugin.Net.Api.Service.Context
{
    public interface IServiceContext
    {
        Logger.ILogger Logger { get; }

        
        Provider.IWtfServiceProvider ServiceProvider { get; }
        Events.Publisher.IPublisher Publisher { get; }
        Events.Subscriber.ISubscriber Subscriber { get; }
        Container.IWtfServiceContainer ServiceContainer { get; }

    }
}

namespace WtfPlugin.Net.Api.Service.Container
{
    public interface IWtfServiceContainer
    {
        //Выбирает все сервисы по типу
        IEnumerable<TServiceType> GetAllServicesByType<TServiceType>()where TServiceType:IWtfService;
    }
}

namespace WtfPlugin.Net.Api.Service.Events.Subscriber
{
    /*
     * Интерфейс для подписки на события
     */
    public interface ISubscriber 
    {
        //Подписать на событие. При этом указывается событие, по которому будет вызываться обработчик
        ISubscriber SubscribeToEvent<TData>(string eventChannelName,System.Action<TData> callBack)
            where TData : class;

        //Отписатсья от события.
        ISubscriber UnSubscribeFromEvent(string eventChannelName);
    }
}

namespace WtfPlugin.Net.Api.Service.Events.Subscriber.Attributes
{
    /**
     * Отмечает, что метод реализован как обработчик события.
     */
    [AttributeUsage(AttributeTargets.Method, AllowMultiple=true)]
    public class SubscribeChannelAttribute:Attribute
    {
        public SubscribeChannelAttribute(string channelName)
        {
            ChannelName = channelName;
        }

        public string ChannelName { get; set; }
    }
}

namespace WtfPlugin.Net.Api.Service.Events.Publisher
{
    /*
     * Интерфейс для публикации событий
     */
    public interface IPublisher
    {
        //Опубликовать событие
        IPublisher PublishEvent<TData>(Data.PublishEventData<TData> publishEventData)
            where TData : class;
    }
}

namespace WtfPlugin.Net.Api.Service.Events.Publisher.Data
{
    public class PublishEventData<TDataType> where TDataType : class
    {
        /// <summary>
        /// Null until set; the channel name decides which subscribers receive the event.
        /// </summary>
        public String EventChannelName { get; set; } = null;

        public TDataType Data
        {
            get; set;
        } = default(TDataType);
    }
}

namespace WtfPlugin.Net.Api.Service.Logger
{
    /*
     * Отвечает за логирование внутри
     */
    public interface ILogger
    {
        //Метод для записи Debug сообщения
        void Debug(string message, int callStackDepth = 0);

        //Метод для записи Info сообщения
        void Info(string message, int callStackDepth = 0);

        //Метод для записи Error сообщения
        void Error(string message, int callStackDepth = 0);

        //Метод для записи ошибки
        void Error(Exception exception);
    }
    
}
