using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using HostCommandUiTypes.Api.Hci;
using HostCommandUiTypes.Api.SignalAnalyzer;
using WiFi.Core.Api.Service.HostCommand;
using WiFi.Core.Api.Service.HostCommand.Data;
using WiFi.Core.Api.Service.Windows.Data;
using WiFi.Core.Imp.Service.HostCommand;
using Prinerel.Data.Message;
using Prinerel.Data.Message.Generic;
using Prinerel.HostCommandService.Net.Data;
using Prinerel.HostCommandService.Net.HciCommand.CommandStreamBuilder;
using Prinerel.HostCommandService.Net.HciCommand.Executor;
using Prinerel.HostCommandService.Net.HciCommand.Provider;
using Prinerel.HostCommandService.Net.Metadata.Provider;
using Prinerel.HostCommandService.Net.Provider;
using Prinerel.HostCommandService.Net.SignalAnalyzer.FileProvider;
using Prinerel.HostCommandService.Net.SignalAnalyzer.FileTreeProvider;
using Prinerel.HostCommandService.Net.StreamBuilder;
using Prinerel.YoyoHostCommands.Data.Command;
using Types.Extensions.String;
using Types.Extensions.Integer;

using WtfPlugin.Net.Api.Service;
using WtfPlugin.Net.Api.Service.Attributes;
using WtfPlugin.Net.Api.Service.Context;

namespace Prinerel.HostCommandService.Net.Service
{
    /// <summary>
    /// Plugin service whose endpoints wrap each provider call and report failure through Result and
    /// Message instead of throwing to the caller.
    /// </summary>
    [ServiceBinding("PrinerelHostCommandService")]
    public class PrinerelHostCommandService : IWtfService, IDisposable
    {
        private readonly IHostCommandService m_HostCommandService;
        private IHostCommandUiDataProvider m_HostCommandUiDataProvider;
        private IHciUIDataProvider m_HciUiDataProvider;
        private readonly string m_WorkspaceDir;
        private readonly IHciCommandStreamBuilder m_HciCommandStreamBuilder;
        private readonly IHciCommandExecutor m_HciCommandExecutor;
        
        /// <summary>
        /// With no workspace given, the folder holding this assembly is used; an unknown location
        /// falls back to an empty path.
        /// </summary>
        internal PrinerelHostCommandService()
            : this(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty, WiFi.Core.Imp.Service.HostCommand.HostCommandService.CreateNew()) {}

        internal PrinerelHostCommandService(string workspaceDir)
            : this(workspaceDir, WiFi.Core.Imp.Service.HostCommand.HostCommandService.CreateNew()) {}

        internal PrinerelHostCommandService(IHostCommandService hostCommandService)
            : this(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty, hostCommandService) { }

        // service context is used to log our messages
        private IServiceContext m_ServiceContext = null;

        private readonly string _defaultCore = "Wifi";

        /// <summary>
        /// Holds errors raised before a logger exists; they are logged once the service is bound.
        /// </summary>
        private readonly List<Exception> m_PreServiceBindingExceptions = new List<Exception>();
        internal PrinerelHostCommandService(string workspaceDir, IHostCommandService hostCommandService)
        {
            m_HostCommandService = hostCommandService;
            m_WorkspaceDir = workspaceDir;

            // A failure here leaves later helpers null; endpoints then either skip work through
            // null-conditional calls or throw and report the error.
            try
            {
                
                m_HciCommandStreamBuilder = HciCommandStreamBuilder.CreateNew();
                m_HciCommandExecutor = HciCommandExecutor.CreateNew();
                m_HostCommandUiDataProvider = HostCommandUiDataProvider.CreateNew(m_WorkspaceDir, _defaultCore);
            }
            catch (Exception e)
            {
                m_PreServiceBindingExceptions.Add(e);
            }
        }
        /// <summary>
        /// Must run before any endpoint, since every error path writes to m_ServiceContext.Logger.
        /// </summary>
        public void OnServiceBind(IServiceContext serviceContext)
        {
            m_ServiceContext = serviceContext;
            m_PreServiceBindingExceptions.ForEach(e =>
            {
                m_ServiceContext.Logger.Error(e);
            });

        }

        /// <summary>
        /// This service end point is used to get list of supported hardware.
        /// </summary>
        /// <param name="core">Core type name (currently support ref/wtf)</param>
		/// <returns>List of available hardware</returns>
        [ServiceEndPointUrl("GetHwNames")]
        internal async Task<OperationReturnDataGeneric<IEnumerable<string>>> GetHwNames(string core = "")
        {
            var res = new OperationReturnDataGeneric<IEnumerable<string>>();
            try
            {
                // This call has no null check, so a provider that failed to build makes this
                // endpoint report an error.
                IEnumerable<string> data = await Task.Run(() => m_HostCommandUiDataProvider.GetHwNames());
                res.Result = true;
                res.Data = data;
            }
            catch (Exception exception)
            {
                m_ServiceContext.Logger.Error(exception);
                res.Result = false;
                res.Message = "Error reading json file. Message: " + exception.Message + ".";
            }

            return res;
        }

        /// <summary>
        /// This service end point is used to create Hci provider.
        /// </summary>
        /// <param name="core">Core type name (currently support ref/wtf)</param>
		/// <returns>Operation message whether success to create or not</returns>
        [ServiceEndPointUrl("CreateHciProvider")]
        internal OperationMessage CreateHciProvider(string core = "")
        {
            var res = new OperationMessage();
            try
            {
                // Replaces any earlier HCI provider; until this succeeds, GetHciConfiguration
                // returns null data with Result true.
                m_HciUiDataProvider = HciUIDataProvider.CreateNew(m_WorkspaceDir, core);
                res.Result = true;
            }
            catch (Exception e)
            {
                m_ServiceContext.Logger.Error(e);
                res.Result = false;
                res.Message = "Error reading json file. Message: " + e.Message + ".";
            }

            return res;
        }

        /// <summary>
        /// This service end point is used to get Configuration of Hci command.
        /// </summary>
		/// <returns>Hci Configuration desired</returns>
        [ServiceEndPointUrl("GetHciConfiguration")]
        internal async Task<OperationReturnDataGeneric<IHciConfiguration>> GetHciConfiguration(IDictionary<string, uint> opCodeType)
        {
            var res = new OperationReturnDataGeneric<IHciConfiguration>();
            try
            {
                // The dictionary must hold both "opCode" and "type", or KeyNotFoundException is
                // reported as an error.
                IHciConfiguration data = await Task.Run(() => m_HciUiDataProvider?.GetHciConfiguration(opCodeType["opCode"], opCodeType["type"]));

                res.Result = true;
                res.Data = data;
            }
            catch (Exception exception)
            {
                m_ServiceContext.Logger.Error(exception);
                res.Result = false;
                res.Message = "Error getting hci command. Message: " + exception.Message + ".";
            }

            return res;
        }

        /// <summary>
        /// This service end point is used to get list of group ids that supported by hardware.
        /// </summary>
        /// <param name="hwName">Hardware name</param>
		/// <returns>List of group ids that supported by selected hardware</returns>
        [ServiceEndPointUrl("GetGroupIds")]
        internal async Task<OperationReturnDataGeneric<IEnumerable<uint>>> GetGroupIds(string hwName)
        {
            var res = new OperationReturnDataGeneric<IEnumerable<uint>>();
            try
            {
                // A provider that was never built gives null data while still reporting success.
                IEnumerable<uint> data = await Task.Run(() => m_HostCommandUiDataProvider?.GetGroupIds(hwName));

                res.Result = true;
                res.Data = data;
            }
            catch (Exception exception)
            {
                m_ServiceContext.Logger.Error(exception);
                res.Result = false;
                res.Message = "Error getting group ids. Message: " + exception.Message + ".";
            }

            return res;
        }

        /// <summary>
        /// This service end point is used to get list of command ids that supported by group.
        /// </summary>
        /// <param name="groupIdDict">Dictionary with Key='groupId' and Value=groupId that user wants to look into (HardwareName)</param>
		/// <returns>List of command ids that supported by group</returns>
        [ServiceEndPointUrl("GetCommandIds")]
        internal async Task<OperationReturnDataGeneric<IEnumerable<uint>>> GetCommandIds(IDictionary<string, object> groupIdDict)
        {
            var res = new OperationReturnDataGeneric<IEnumerable<uint>>();

            // Only groupId is checked; a missing "hwName" throws inside the task and is reported
            // by the catch below.
            if (!groupIdDict.ContainsKey("groupId"))
            {
                string msg = "Error body does not contain group Id";
                m_ServiceContext.Logger.Error(msg);
                res.Result = false;
                res.Message = msg;
                return res;
            }
            try
            {
                // Convert.ToUInt32 accepts numbers or numeric strings; negative or non-numeric
                // values throw and are reported as errors.
                IEnumerable<uint> data = await Task.Run(() => m_HostCommandUiDataProvider?.GetCommandIds((string)groupIdDict["hwName"], Convert.ToUInt32(groupIdDict["groupId"] )));

                res.Result = true;
                res.Data = data;
            }
            catch (Exception exception)
            {
                m_ServiceContext.Logger.Error(exception);
                res.Result = false;
                res.Message = "Error getting command ids. Message: " + exception.Message + ".";
            }

            return res;
        }

        /// <summary>
        /// This service end point is used to get Host Command.
        /// </summary>
        /// <param name="grpCmdId">Dictionary with Key='groupId'/'commandId' and Value=groupId/command that user wants to look into (HardwareName)</param>
		/// <returns>Host Command desired</returns>
        [ServiceEndPointUrl("GetHostCommand")]
        internal async Task<OperationReturnDataGeneric<HostCommand>> GetHostCommand(IDictionary<string, object> grpCmdId)
        {
            var res = new OperationReturnDataGeneric<HostCommand>();
            // All three keys are required; this condition is true when any of them is missing.
            if (!(grpCmdId.ContainsKey("hwName") && grpCmdId.ContainsKey("groupId")) || !grpCmdId.ContainsKey("commandId"))
            {
                string msg = "Error body does not contain command Id or group Id";
                m_ServiceContext.Logger.Error(msg);
                res.Result = false;
                res.Message = msg;
                return res;
            }
            try
            {
                HostCommand data = await Task.Run(() => m_HostCommandUiDataProvider?.GetHostCommand((string)grpCmdId["hwName"], Convert.ToUInt32(grpCmdId["groupId"]), Convert.ToUInt32(grpCmdId["commandId"])));

                res.Result = true;
                res.Data = data;
            }
            catch (Exception exception)
            {
                m_ServiceContext.Logger.Error(exception);
                res.Result = false;
                res.Message = "Error getting host command. Message: " + exception.Message + ".";
            }

            return res;
        }

        /// <summary>
        /// This service end point is used to send Host Command data.
        /// </summary>
        /// <param name="execCmd">Executable command that include hexadecimal (string) command to send and group/command ids</param>
		/// <returns>Operation message whether success when sending or not</returns>
        [ServiceEndPointUrl("SendHostCommand")]
        internal OperationMessage SendHostCommand(ExecutableCommand execCmd)
        {
            var res = new OperationMessage();
            var respData = new RespData();
            try
            {
                WiFiDriverRefTypeDataResponse<RespData> response = m_HostCommandService.SendHostCommand(new HostCommandData<CommandData>
                {
                    Header = new HostCommandHeader
                    {
                        CmdId = byte.Parse(execCmd.commandId, System.Globalization.NumberStyles.HexNumber),
                        GroupId = byte.Parse(execCmd.groupId, System.Globalization.NumberStyles.HexNumber)
                    },
                    Data = new CommandData()
                    {
                        Data = execCmd.cmd.FromHexString().ToArray()
                    }
                }, respData);

                // A call that returns counts as success unless the driver header reports a
                // failure.
                res.Result = true;

                if (!response.OidResponseHeader.Result)
                {
                    m_ServiceContext.Logger.Error("SendHostCommand: Failed to send host command - " +
                                                 response.OidResponseHeader.ErrorMessage);
                    res.Result = false;
                    res.Message = "Error Failed to send command";
                }
            }
            catch (Exception e)
            {
                m_ServiceContext.Logger.Error(e);
                res.Result = false;
                res.Message = "Failed to send Host Command, Message: " + e.Message + ".";
            }

            return res;
        }

        /// <summary>
        /// This service end point is used get host command string (from string array).
        /// </summary>
        /// <param name="commandValues">Dictionary with Key='opCode'/'size'/'fields' and Value=numbers (as string)/numbers (as string)/array of {'size', 'value'}</param>
		/// <returns>Host command as hexadecimal string</returns>
        [ServiceEndPointUrl("GetHostCommandString")]
        internal OperationReturnDataGeneric<string> GetHostCommandString(CommandValues commandValues)
        {
            // An empty field list or a zero size is rejected before any bytes are built; a null
            // field list throws here instead.
            if (!commandValues.fields.Any() || commandValues.size == 0)
            {
                m_ServiceContext.Logger.Error("GetHostCommandString: no value fields");
                return new OperationReturnDataGeneric<string>
                {
                    Result = false,
                    Message = "Error: Empty value fields."
                };
            }
            var res = new OperationReturnDataGeneric<string>();
            // A new builder is made per call, since it holds no state.
            IHostCommandStreamBuilder commandStreamBuilder = HostCommandStreamBuilder.CreateNew();
            try
            {
                res.Data = commandStreamBuilder.GetStringFromCommandValues(commandValues);
                res.Result = true;
            }
            catch (Exception e)
            {
                // This failure is returned but not logged, unlike the other endpoints.
                res.Message = "Failed to get Host Command string, Message: " + e.Message + ".";
                res.Result = false;
            }

            return res;
        }

        /// <summary>
        /// This service end point is used to send Hci Command data.
        /// </summary>
        /// <param name="hciCommandData">data containing HCI command opcode, and command hexstring</param>
        /// <returns>Operation message whether success when sending or not</returns>
        [ServiceEndPointUrl("SendHciCommand")]
        internal async Task<OperationMessage> SendHciCommand(HciCommandData hciCommandData)
        {
            var res = new OperationMessage();
            try
            {
                // A null stream, from a missing builder or a build failure, leads to the failure
                // message below and not to an exception.
                byte[] commandStream = m_HciCommandStreamBuilder?.GetCommandStream(hciCommandData);
                
                if (commandStream != null && m_HciCommandExecutor != null)
                {
                    await m_HciCommandExecutor.ExecuteCommand(commandStream);
                    res.Result = true;
                }
                else
                {
                    res.Result = false;
                    res.Message = "Failed to send Hci Command, creating byte stream failed";
                }
            
            }
            catch (Exception exception)
            {
                m_ServiceContext.Logger.Error(exception);
                res.Result = false;
                res.Message = "Failed to send Hci Command, Message: " + exception.Message + ".";
            }
            return res;
        }

        /// <summary>
        /// This service end point is used to get Signal Analyzer file tree.
        /// </summary>
		/// <returns>Get Signal Analyzer file tree</returns>
        [ServiceEndPointUrl("GetSignalFileTree")]
        internal async Task<OperationReturnDataGeneric<SignalAnalyzerDirectory>> GetSignalFileTree()
        {
            var res = new OperationReturnDataGeneric<SignalAnalyzerDirectory>();

            // The provider is created per request, so a signals folder added at runtime is picked
            // up by the next call.
            ISignalAnalyzerFileTreeProvider provider = SignalAnalyzerFileTreeProvider.CreateNew(m_WorkspaceDir);

            try
            {

                SignalAnalyzerDirectory data = await Task.Run(() => provider.GetFileTree());
                res.Result = true;
                res.Data = data;
            }
            catch(Exception e)
            {
                m_ServiceContext.Logger.Error(e);
                res.Result = false;
                res.Message = "Failed to get signal file tree, Message: " + e.Message + ".";
            }

            return res;
        }
        /// <summary>
        /// This service end point is used to get Signal Analyzer groups from a file.
        /// </summary>
        /// <param name="context">Context containing the information of the file directory (optional)</param>
		/// <returns>Signal Analyzer groups</returns>
        [ServiceEndPointUrl("GetSignalGroups")]
        internal async Task<OperationReturnDataGeneric<IEnumerable<ISignalsGroup>>> GetSignalGroups(SignalFileRequestContext context)
        {
            var res = new OperationReturnDataGeneric<IEnumerable<ISignalsGroup>>();

            // A null context throws inside the task and is reported as a failure.
            ISignalAnalyzerFileProvider provider = SignalAnalyzerFileProvider.CreateNew(m_WorkspaceDir);

            try
            {
                IEnumerable<ISignalsGroup> data = await
                    Task.Run(() => provider.GetSignalsGroups(context.FileName, context.FileDirectoryName));

                res.Result = true;
                res.Data = data;
            }
            catch (Exception e)
            {
                m_ServiceContext.Logger.Error(e);
                res.Result = false;
                res.Message = "Failed to get signal groups, Message: " + e.Message + ".";
            }

            return res;
        }

        /// <summary>
        /// This service end point is used to get Metadata.
        /// </summary>
        /// <param name="metadataKey">Key of the desired metadata section.</param>
		/// <returns>Metadata in json (as String) associated with the key</returns>
        [ServiceEndPointUrl("GetMetadata")]
        internal OperationReturnDataGeneric<string> GetMetadata(string metadataKey)
        {
            // Metadata errors go back to the caller but are not logged.
            IWifiConfigMetadataProvider provider = WifiConfigMetadataProvider.CreateNew(m_WorkspaceDir);
            var res = new OperationReturnDataGeneric<string>();
            try
            {
                res.Data = provider.GetMetadata(metadataKey);
                res.Result = true;
            }
            catch (Exception e)
            {
                res.Message = "Failed to get Metadata message: " + e.Message + ".";
                res.Result = false;
            }

            return res;
        }

        /// <summary>
        /// Called when the object is being disposed after any service endpoint
        /// It is a good place to perform any cleanup you might want
        /// </summary>
        public void Dispose()
        {
        }
    }
}
