/*
 * Receives tool commands over HTTP and sends replies back to WebSocket clients by an indirect
 * route. HandleCommandAsync reads the raw body and records the local port. HandleRequestAsync then
 * parses the body into T, runs the built-in connect, disconnect, state and about actions on the
 * shared device handler, and passes the options to the derived controller's
 * HandleToolCommandAsync. Replies such as device state or errors are serialized and POSTed to this
 * same server's ws/queue endpoint, where WebSocketsController broadcasts them. A failure in any
 * step is queued as an error message and then rethrown.
 */
using OEMToolsCore.Device.Handlers;
using OEMToolsCore.Enums;
using OEMToolsCore.Logger;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using OEMToolsCore.Messages;
using System.Collections.Concurrent;
using System.Threading.Channels;
using OEMToolsCore.Modules;
using System.Net.Http;

namespace OEMToolsCore.Controllers
{
    public abstract class OemControllerBase : ControllerBase
    {
        /// <summary>
        /// Static and declared on the non-generic base, so one logger instance is shared by every
        /// controller derived from it, WebSocketsController included.
        /// </summary>
        protected static NLogger mLogger = new NLogger("");
        protected async Task<string> GetReceivedRequestBodyAsync()
        {
            // Disposing the reader also disposes Request.Body, so the body can be read only once
            // per request. It is decoded as UTF-8 whatever charset the request declares.
            using var reader = new StreamReader(Request.Body, Encoding.UTF8);
            return await reader.ReadToEndAsync();
        }
    }

    [ApiController]
    [Route("/api/oemtools")]
    public abstract class OemToolsControllerBase<T> : OemControllerBase where T : OemOptions
    {
        /// <summary>
        /// Joined with _port in QueueMessageAsync. For example, port 5000 gives the ws/queue path
        /// on localhost port 5000, which WebSocketsController serves through its /ws route and
        /// queue action.
        /// </summary>
        private const string WEB_SOCKETS_RESPONSE_QUEUE_URI = "ws/queue";

        /// <summary>
        /// Static per closed generic type, so each OemToolsControllerBase&lt;T&gt; keeps its own
        /// port. It is written on every command request and read by QueueMessageAsync, so queued
        /// messages need a command to have arrived first.
        /// </summary>
        static private int _port;

        /// <summary>
        /// Static, so every request handled by the same closed generic type shares one device
        /// handler and its connection state.
        /// </summary>
        protected static DeviceHandler mDeviceHandler;

        /// <summary>
        /// Runs after the device handler has connected and before the device state message is
        /// queued.
        /// </summary>
        protected abstract void OnConnect();

        /// <summary>
        /// Called for every command, including the built-in connect, disconnect, state and about
        /// ones, after their built-in handling; its result becomes the HTTP response.
        /// </summary>
        protected abstract Task<HttpResponse> HandleToolCommandAsync(T options);

        [HttpPost("command")]
        public async Task<HttpResponse> HandleCommandAsync()
        {
            var requestBody = await GetReceivedRequestBodyAsync();
            // Recorded before handling so that QueueMessageAsync posts back to the port this
            // request came in on.
            _port = Request.HttpContext.Connection.LocalPort;

            try
            {
                return await HandleRequestAsync(requestBody);
            }
            catch (Exception ex)
            {
                // The failure is first queued to WebSocket clients as an error message, then
                // rethrown so the HTTP caller still sees the request fail.
                await OnRequestFailed(ex);

                throw;
            }
        }

        [HttpPost("keepalive")]
        public KeepAliveMessage HandleKeepAlive()
        {
            // Builds a fresh message without touching the device handler, so it answers even when
            // no device is connected.
            return new KeepAliveMessage();
        }

        protected async Task QueueMessageAsync(IMessage message)
        {
            var messageUri = $"http://localhost:{_port}/{WEB_SOCKETS_RESPONSE_QUEUE_URI}";

            // A new HttpClient for each message. The response status of the POST is not inspected,
            // so only a failure to reach the endpoint surfaces as an exception here.
            using var httpClient = new HttpClient();

            var messageJson = message.ToJson();

            using var stringContent = new StringContent(messageJson);

            await httpClient.PostAsync(messageUri, stringContent);
        }

        private AboutMessage GetAboutMessage()
        {
            var message = new AboutMessage();

            // When Data is null the message is returned with nothing filled in.
            if (message.Data != null)
            {
                // On Linux the version comes from verfile.tic in the working directory. Elsewhere
                // it comes from the entry assembly's product version, or N/A when that is null.
                if (OperatingSystem.IsLinux())
                {
                    message.Data.ToolVersion = GetVersionFromTicFile();
                }
                else
                {
                    var appVersion = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
                    message.Data.ToolVersion = appVersion.ProductVersion != null ? appVersion.ProductVersion : "N/A";
                }
                mLogger.Info("App Version:" + message.Data.ToolVersion);
                // Radio details are queried only for radios that report connected, so a Wi-Fi-only
                // device leaves the Bluetooth fields at their defaults.
                if (mDeviceHandler.IsWifiConnected)
                {
                    message.Data.WifiFWVersion = mDeviceHandler.GetWifiFwVersion();
                    message.Data.WifiDriverVersion = mDeviceHandler.GetWifiDriverVersion();
                    message.Data.WifiUscVersion = mDeviceHandler.GetWifiUSCVersion();
                    message.Data.MacAddress = mDeviceHandler.GetMacAddressWFPM();
                    message.Data.OemVersion = mDeviceHandler.GetOemVersion();
                    mLogger.Info($"Device Wifi versions:{Environment.NewLine}Wifi FW Version: {message.Data.WifiFWVersion}" +
                        $"{Environment.NewLine}Wifi Driver Version: {message.Data.WifiDriverVersion}{Environment.NewLine}Wifi USC Version: {message.Data.WifiUscVersion}" +
                        $"{Environment.NewLine}Mac Address: {message.Data.MacAddress}{Environment.NewLine}OEM Version: {message.Data.OemVersion}{Environment.NewLine}");
                }

                if (mDeviceHandler.IsBluetoothConnected)
                {
                    message.Data.BluetoothFwVersion = mDeviceHandler.GetBluetoothFwVersion();
                    message.Data.BluetoothUscVersion = mDeviceHandler.GetBluetoothUscVersion();
                    message.Data.BluetoothPatchNumber = mDeviceHandler.GetBluetoothFwPatchNumber();
                    message.Data.BluetoothBDAddress = mDeviceHandler.GetBluetoothBDAddress();
                    mLogger.Info($"Device Bluetooth versions:{Environment.NewLine}Bluetooth FW Version: {message.Data.BluetoothFwVersion}" +
                        $"{Environment.NewLine}Bluetooth USC Version: {message.Data.BluetoothUscVersion}{Environment.NewLine}Bluetooth Patch Number: {message.Data.BluetoothPatchNumber}" +
                        $"{Environment.NewLine}Bluetooth BD Address: {message.Data.BluetoothBDAddress}{Environment.NewLine}");
                }
            }

            return message;
        }

        private async Task SendAboutMessageAsync()
        {
            var aboutMessage = GetAboutMessage();

            await QueueMessageAsync(aboutMessage);

            mLogger?.Log(LogLevel.Information, "About message was sent");
        }

        private async Task SendDeviceStateMessageAsync()
        {
            var deviceStateMessage = GetDeviceStateMessage();

            await QueueMessageAsync(deviceStateMessage);

            mLogger.Log(LogLevel.Information, "Device state message was sent");
        }

        /// <summary>
        /// The snapshot combines the hardware type reported by Wi-Fi with the connection flags of
        /// both radios.
        /// </summary>
        private DeviceStateMessage GetDeviceStateMessage() =>
            new DeviceStateMessage(mDeviceHandler.GetHwType(), mDeviceHandler.IsWifiConnected, mDeviceHandler.IsBluetoothConnected);

        private async Task<HttpResponse> HandleRequestAsync(string requestBody)
        {
            mLogger.Log(LogLevel.Trace, "Request body: " + requestBody);
            var options = HelperMethods.ParseRawCommand<T>(requestBody);
            // Exit ends the process at once with code 0, before any other flag in the same command
            // is acted on.
            if (options.Exit)
            {
                Environment.Exit(0);
            }
            // The branches below are else-if, so at most one of connect, disconnect, state or
            // about runs per command, and connect wins when several are set.
            if (options.Connect)
            {
                if (OperatingSystem.IsLinux())
                {
                    // On Linux the connect helper script runs to completion first. Its redirected
                    // standard output is read asynchronously and discarded, and WaitForExit blocks
                    // this request until the script ends.
                    var process = new Process()
                    {
                        StartInfo = {FileName = "runConnectApp.sh",RedirectStandardOutput = true,RedirectStandardError = true}
                    };

                    process.OutputDataReceived += (s, e) => { Console.Write(String.Empty); };
                    process.Start();
                    process.BeginOutputReadLine();
                    process.WaitForExit();
                }
                // Passes the same values as the interface defaults (false, true).
                mDeviceHandler.Connect(false,true);
                OnConnect();
                // State is queued after OnConnect, so clients see the device as it is after the
                // derived controller's setup.
                await SendDeviceStateMessageAsync();
                mLogger.Log(LogLevel.Information, "Device is connected");
            }
            else if (options.Disconnect)
            {
                mDeviceHandler.Disconnect();
                await SendDeviceStateMessageAsync();
                mLogger.Log(LogLevel.Information, "Device is disconnected");

            }
            else if (options.GetDeviceState)
            {
                await SendDeviceStateMessageAsync();
            }
            else if (options.About)
            {
                await SendAboutMessageAsync();
            }

            return await HandleToolCommandAsync(options);
        }

        protected async Task SendErrorMessageAsync(string message)
        {
            var errorMessage = new GenericStringMessage("error", message);

            await QueueMessageAsync(errorMessage);
        }

        /// <summary>
        /// Virtual so derived controllers can change how failures are reported. The default logs
        /// the exception and queues its message in quotes; for example, a message Timeout gives
        /// Request failed with exception: "Timeout".
        /// </summary>
        protected virtual async Task OnRequestFailed(Exception ex)
        {
            var errorMessage = "Request failed with exception: \"" + ex.Message + "\"";

            mLogger.Log(ex);

            await SendErrorMessageAsync(errorMessage);
        }
        private string GetVersionFromTicFile()
        {
            string xFileName = "verfile.tic";
            string xProjectAbsPath = Path.Combine(Directory.GetCurrentDirectory(), xFileName);
            if (!System.IO.File.Exists(xProjectAbsPath))
            {
                return "N/A";
            }
            string xFileContent = System.IO.File.ReadAllText(xProjectAbsPath);
            // Takes the text after the last colon, trims its leading spaces and splits it on
            // underscores; letters are then stripped from the second and third parts. For example,
            // "v: 11_Q3_B17" gives 11, Q3 and B17 and the result 17-113. Non-letter characters
            // such as a trailing newline are kept.
            string[] xFileWords = xFileContent.Split(':').Last().TrimStart().Split('_');
            try
            {
                string xYear = xFileWords[0];
                string xQ = new string(xFileWords[1].Where(c => !char.IsLetter(c)).ToArray());
                string xBuildNumber = new string(xFileWords[2].Where(c => !char.IsLetter(c)).ToArray());
                return xBuildNumber + "-" + xYear + xQ;
            }
            catch
            {
                return "N/A";
            }
        }
    }
}
