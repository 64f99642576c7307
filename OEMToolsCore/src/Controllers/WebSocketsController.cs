/*
 * Relays queued JSON messages to every connected WebSocket client. Messages arrive as POST bodies
 * on ws/queue and go into one static unbounded channel, while clients connect on ws/response and
 * stay in a static dictionary until they close. MessagesPublisherWorkerAsync drains the channel
 * and sends each message to every open client, so nothing is delivered until that loop is running.
 */
using System;
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using OEMToolsCore.Enums;

namespace OEMToolsCore.Controllers
{
    [ApiController]
    [Route("/ws")]
    public class WebSocketsController : OemControllerBase
    {
        /// <summary>
        /// Static because each request gets a new controller instance; each connection is keyed by
        /// a fresh Guid.
        /// </summary>
        private static readonly ConcurrentDictionary<Guid, WebSocket> mConnectedClients = new ConcurrentDictionary<Guid, WebSocket>();
        private static readonly Channel<string> mMessagesChannel = System.Threading.Channels.Channel.CreateUnbounded<string>();

        [HttpPost("queue")]
        public async Task QueueResponseAsync()
        {
            var jsonMessage = await GetReceivedRequestBodyAsync();

            // On an unbounded channel TryWrite fails only after the writer has been completed, so
            // this loop normally exits on its first check.
            while (!mMessagesChannel.Writer.TryWrite(jsonMessage))
            {
                await Task.Delay(100);
            }
        }

        [HttpGet("response")]
        public async Task AcceptClientAsync()
        {
            if (HttpContext.WebSockets.IsWebSocketRequest)
            {
                var guid = Guid.NewGuid();
                var webSocketClient = await HttpContext.WebSockets.AcceptWebSocketAsync();

                while (!mConnectedClients.TryAdd(guid, webSocketClient));

                mLogger.Log(LogLevel.Trace, $"WebSocket client {guid} connected");

                // The action waits for the close handshake, which keeps the request, and so the
                // socket, alive for the whole session.
                await WaitForWebSocketClose(guid);
            }
            else
            {
                // A plain HTTP request to this route gets 400 and no socket.
                HttpContext.Response.StatusCode = 400;
            }
        }
        
        public static async Task MessagesPublisherWorkerAsync()
        {
            await foreach (var message in mMessagesChannel.Reader.ReadAllAsync())
            {
                var bytes = Encoding.UTF8.GetBytes(message);
                var messageAsArraySegment = new ArraySegment<byte>(bytes, 0, bytes.Length);

                // Clients are sent to one after another and sockets that are not Open are skipped.
                // A failed send is only logged, so the remaining clients still get the message.
                foreach (var client in mConnectedClients.Values)
                {
                    try
                    {
                        if (client.State == WebSocketState.Open)
                        {
                            await client.SendAsync(messageAsArraySegment, WebSocketMessageType.Text, true, CancellationToken.None);
                        }
                    }
                    catch (Exception e)
                    {
                        mLogger.Log(e);
                    }
                }
            }
        }

        private async Task WaitForWebSocketClose(Guid guid)
        {
            var webSocket = mConnectedClients[guid];
            // A zero-length buffer: the receive only detects when the client's first frame
            // arrives, and that frame is expected to be Close.
            var receiveBuffer = new ArraySegment<byte>(Array.Empty<byte>());
            WebSocketReceiveResult receiveResult;
            try
            {
                receiveResult = await webSocket.ReceiveAsync(receiveBuffer, CancellationToken.None);
            }
            catch (Exception)
            {
                // If the receive throws, the client is dropped from the dictionary before the
                // exception propagates.
                mConnectedClients.TryRemove(guid, out _);
                throw;
            }

            if (receiveResult.MessageType == WebSocketMessageType.Close)
            {
                await webSocket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure,
                    "Closed in server by the client", CancellationToken.None);

                while (!mConnectedClients.TryRemove(guid, out _));

                mLogger.Log(LogLevel.Trace, $"Closed WebSocket client: {guid}");

            }
            else
            {
                mLogger.Log(LogLevel.Error, $"Unexpected message type: {receiveResult.MessageType}");
            }
        }
    }
}
