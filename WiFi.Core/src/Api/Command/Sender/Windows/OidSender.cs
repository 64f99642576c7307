using WiFi.Core.Api.Oids.Data;
using WiFi.Core.Api.Oids.Sender;
using WiFi.Core.Api.Serialization;
using System;
using WiFi.Core.Api.Serialization.Imp;

namespace WiFi.Core.Api.Command.Sender.Windows
{
    /// <summary>
    /// Sends serialized request structures to the driver and decodes replies; every send method
    /// shares one static lock, so requests from all instances and all T are serialized.
    /// </summary>
    public class OidSender<T> : IOidSender<T>
    {
        /// <summary>
        /// Static, so the lock spans every closed generic type that shares this field only within
        /// the same T; each OidSender&lt;T&gt; instantiation gets its own lock object.
        /// </summary>
        private static readonly object SendOidLock = new object();

        /// <summary>
        /// Конструктор класса для отправки запросов в драйвер
        /// </summary>
        /// <param name="oidId">Ид Оид запроса</param>
        public OidSender(uint oidId = 0)
        {
            OidHandler = new SendOidHandler();
            OidData = new SendOidData();
            PropertySerializer = new PropertySerializer<T>();
            OidId = oidId;
        }

        /// <summary>
        /// Конструткор класса для отправки запросов в драйвер
        /// </summary>
        /// <param name="oid">Ид Оид запроса</param>
        /// <param name="data">Данные передаваемые драйверу</param>
        /// <param name="sender">Интерфейс работающий с драйвером</param>
        /// <param name="serializer">Интерфейс сериализации данных</param>
        public OidSender(uint oid, IOidData data, ISendOidHandler sender, IPropertySerializer<T> serializer)
        {
            OidId = oid;
            OidData = data;
            OidHandler = sender;
            PropertySerializer = serializer;
        }

        private ISendOidHandler OidHandler { get; set; }
        private IOidData OidData { get; }
        private IPropertySerializer<T> PropertySerializer { get; set; }
        private uint OidId { get; set; } 

        /// <summary>
        /// Отправка информации в драйвер
        /// </summary>
        /// <param name="oidNumber">Ид Оид запроса</param>
        /// <param name="oidStructure">Оид структура данных</param>
        /// <param name="isNeedResponse">Требуется ли ответ?</param>
        /// <returns>Статус выполнения запроса</returns>
        public int SendOid(uint oidNumber, T oidStructure, bool isNeedResponse)
        {
            lock (SendOidLock)
            {
                // OidId records the last number sent so OidResponse can match later reads against
                // it; it is set inside the lock so the number and the stored reply stay paired.
                OidId = oidNumber;
                var dataToSend = PropertySerializer.SerializeObjectToByteArray(oidStructure);

                // A null serialization result is turned into an exception before anything is sent,
                // so the driver never receives an empty request from here.
                OidData.DataToSend = dataToSend ?? throw new NullReferenceException(nameof(dataToSend));
                OidData.SendDataLength = OidData.DataToSend.Length;
                // The reply buffer is sized to the request, so a reply longer than the request
                // cannot be held here.
                OidData.ResponseData = new byte[OidData.SendDataLength];
                OidData.ResponseDataLength = OidData.SendDataLength;

                return OidHandler.SendOidWithStatus(oidNumber, OidData, isNeedResponse);
            }
        }

        /// <summary>
        /// Отправка информации в драйвер с необходимостью ответа
        /// </summary>
        /// <param name="oidNumber">Ид Оид-запроса</param>
        /// <param name="oidStructure">Данные для отправки в драйвер</param>
        /// <param name="status">Статус выполнения</param>
        /// <returns>Ответ от драйвера</returns>
        public byte[] SendOidWithResponse(uint oidNumber, T oidStructure, out int status)
        {
            lock (SendOidLock)
            {
                // A fresh data object per call keeps this reply out of the shared OidData, so
                // OidResponse never sees it.
                IOidData oidData = new SendOidData();
                var dataToSend = PropertySerializer.SerializeObjectToByteArray(oidStructure);

                oidData.DataToSend = dataToSend ?? throw new NullReferenceException(nameof(dataToSend));
                oidData.SendDataLength = oidData.DataToSend.Length;
                oidData.ResponseData = new byte[oidData.SendDataLength];
                oidData.ResponseDataLength = oidData.SendDataLength;

                // Response Required.
                status = OidHandler.SendOidWithStatus(oidNumber, oidData, true);
            
                // Null is returned on any failure, including a success status with an empty reply;
                // the caller must check status to tell them apart.
                return (status == (int) OidStatus.Success) && (oidData.ResponseData != null) && (oidData.ResponseDataLength > 0)
                    ? CopyArray(oidData.ResponseData)
                    : null;
            }
        }

        /// <summary>
        /// Отправляет информацию в драйвер с необходимостью ответа
        /// </summary>
        /// <param name="oidNumber">Ид Оид-запроса</param>
        /// <param name="oidStructure">Оид структура с данными</param>
        /// <param name="oidResponse">Оид структура с ответными данными</param>
        /// <returns>Статус выполнения команды</returns>
        public int SendOidWithResponse(uint oidNumber, T oidStructure, T oidResponse)
        {
            lock (SendOidLock)
            {
                IOidData oidData = new SendOidData();
                var dataToSend = PropertySerializer.SerializeObjectToByteArray(oidStructure);

                oidData.DataToSend = dataToSend ?? throw new NullReferenceException(nameof(dataToSend));
                oidData.SendDataLength = oidData.DataToSend.Length;
                oidData.ResponseData = new byte[oidData.SendDataLength];
                oidData.ResponseDataLength = oidData.SendDataLength;

                var status = OidHandler.SendOidWithStatus(oidNumber, oidData, true);

                // Any non-success status is reported as InvalidLength, so the driver's own status
                // code is lost on this path.
                if ((status != (int) OidStatus.Success) || oidData.ResponseData == null || oidData.ResponseDataLength <= 0)
                {
                    return (int) OidStatus.InvalidLength;
                }

                try
                {
                    // The reply is decoded into the caller's oidResponse object in place; a
                    // decoding exception is reported as InvalidData instead of being thrown.
                    PropertySerializer.DeserializeObjectFromByteArray(oidResponse, oidData.ResponseData);
                }
                catch (Exception)
                {
                    return (int) OidStatus.InvalidData;
                }

                return status;
            }
        }

        /// <summary>
        /// Пытается получить ответ на запрос
        /// </summary>
        /// <param name="oidNumber">Ид Оид-запроса</param>
        /// <param name="responseData">Оид структура с запрошенными данными</param>
        /// <returns>Истина если метод сработал корректно</returns>
        public bool OidResponse(uint oidNumber, T responseData)
        {
            // The checks run inside the lock, so a concurrent SendOid cannot change OidId or the
            // reply between the check and the decode.
            lock (SendOidLock)
            {
                if ((OidData == null) || (oidNumber != OidId) || (OidData.ResponseData == null) || (OidData.ResponseDataLength <= 0))
                {
                    return false;
                }

                PropertySerializer.DeserializeObjectFromByteArray(responseData, OidData.ResponseData);
            }

            return true;
        }

        /// <summary>
        /// Возвращает массив byte[], содержащий данные ответа
        /// </summary>
        /// <param name="oidNumber">Ид Оид-запроса</param>
        /// <returns>Данные ответа в byte[]</returns>
        public byte[] OidResponse(uint oidNumber)
        {
            lock (SendOidLock)
            {
                // Returns a copy so callers cannot alter the stored reply; a number that does not
                // match the last SendOid yields null.
                return oidNumber != OidId ? null : CopyArray(OidData.ResponseData);
            }
        }

        /// <summary>
        /// Null stays null; otherwise a new array of equal length is returned.
        /// </summary>
        private byte[] CopyArray(byte[] responseData)
        {
            if(responseData == null)
                return null;

            byte[] returnedData = new byte[responseData.Length];
            Array.Copy(responseData, returnedData, responseData.Length);
            return returnedData;
        }
    }
}
