using System;
using WiFi.Core.Api.Oids.Sender;
using WiFi.Core.Api.Serialization;
using WiFi.Core.Api.Serialization.Imp;

namespace WiFi.Core.Api.Command.Sender.Windows
{
    /// <summary>
    /// Класс работы с запросами для СВ микрокода
    /// </summary>
    public class SendCommand<T> : ISendCommand<T>
    {
        #region Coonst 

        /// <summary>
        /// Set in Flags only when the caller asks for a reply; the other flags are never set by
        /// this class.
        /// </summary>
        private const uint SvFlagsResponseRequired = 0x00000001;
        public const uint SvFlagsSendUmacCmd = 0x00000002; // Send only - command was sent through the UMAC interface
        public const uint SvFlagsSendRawCmd = 0x00000004; // Send only - raw command; no wrapper
        public const uint SvFlagsSendImmediateCmd = 0x00000008; // Immediate, out of band message
        public const uint SvFlagsConcatImmediateCmd = 0x00000010;
        private const uint SvOidSendHostCommand = 0xFF400007;
        private const uint CommandQueueId = 9;

        #endregion

        #region Private Readonly Fields

        private readonly IOidSender<WinSvCommandOidStructure> m_CommandOidSender;
        private readonly IPropertySerializer<T> m_PropertySerializer;

        #endregion

        /// <summary>
        /// Инициализирует новый экземпляр объекта для отправки команды
        /// </summary>
        public SendCommand()
        {
            // The command OID number is both given to the sender here and passed again on every
            // SendOid call.
            m_CommandOidSender = new OidSender<WinSvCommandOidStructure>(SvOidSendHostCommand,
                new SendOidData(),
                new SendOidHandler(), 
                new PropertySerializer<WinSvCommandOidStructure>());
            m_PropertySerializer = new PropertySerializer<T>();
        }

        /// <summary>
        /// Инициализирует новый экземпляр объекта для отправки команды. 
        /// </summary>
        /// <param name="oidSender">Интерфейс отправки OIDов</param>
        /// <param name="propertySerializer">Сериализатор параметров</param>
        public SendCommand(IOidSender<WinSvCommandOidStructure> oidSender,
            IPropertySerializer<T> propertySerializer)
        {
            m_CommandOidSender = oidSender;
            m_PropertySerializer = propertySerializer;
        }

        #region Private Methods

        /// <summary>
        /// Виртуальный метод заполнения массива данных сериализованными данными от команды
        /// </summary>
        /// <param name="data">Объект данных для сериализации</param>
        /// <returns>Массив byte данных для отправки в драйвер</returns>
        protected virtual byte[] GetCommandDataArray(T data)
        {
            return m_PropertySerializer.SerializeObjectToByteArray(data);
        }

        /// <summary>
        /// Виртуальный метод заполнения структуры OIDна отправку
        /// </summary>
        /// <param name="commandId">Ид команды</param>
        /// <param name="data">Данные команды</param>
        /// <param name="response">Необходимость ответа от драйвера</param>
        /// <returns>Структура OIDна отправку WinSvCommandOidStructure</returns>
        protected virtual WinSvCommandOidStructure FillCommandOidStructure(uint commandId, byte[] data, bool response)
        {
            // CommandLength 12 is replaced below by the copied data length, so it never reaches
            // the driver.
            var command = new WinSvCommandOidStructure
            {
                QueueId = CommandQueueId,
                CmdId = commandId,
                CommandLength = WinSvCommandOidStructure.CommandDataLength,
                Flags = response ? SvFlagsResponseRequired : 0x00
            };

            // A new structure's buffer is always replaced with 2560 bytes unless its initializer
            // already provides that size; the fixed size matches the driver's command buffer
            // layout.
            command.CmdBuf = (command.CmdBuf != null) && (command.CmdBuf.Length == WinSvCommandOidStructure.CmdMaxBuff)
                ? command.CmdBuf
                : new byte[WinSvCommandOidStructure.CmdMaxBuff];

            // Data longer than 2560 bytes is silently truncated, e.g. 3000 bytes sends only the
            // first 2560 and CommandLength 2560.
            var cmdDataLen = (data.Length <= command.CmdBuf.Length) ? data.Length : command.CmdBuf.Length;

            command.CommandLength = (uint)cmdDataLen;
            Buffer.BlockCopy(data, 0, command.CmdBuf, 0, cmdDataLen);

            return command;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Отправка запроса в драйвер
        /// </summary>
        /// <param name="commandId">Ид выполняемой команды</param>
        /// <param name="commandData">Данные для отправки в драйвер</param>
        /// <param name="responseRequired">Истина если требуется ответ</param>
        /// <returns>Статус выполнения отправки</returns>
        public int SendHostCommand(uint commandId, T commandData, bool responseRequired)
        {
            byte[] cmdData;

            try
            {
                // Any serialization failure, including a null result, is passed on to the
                // caller, so no command is sent.
                cmdData = GetCommandDataArray(commandData) ?? throw new NullReferenceException(nameof(cmdData));
            }
            catch
            {
                throw;
            }

            var command = FillCommandOidStructure(commandId, cmdData, responseRequired);
            // isNeedResponse is always false here; a requested reply is signalled only through the
            // Flags bit inside the command, not through the OID call.
            return m_CommandOidSender.SendOid(SvOidSendHostCommand, command, false);
        }

        #endregion
    }
}
