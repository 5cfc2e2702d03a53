// Stand-in for the WebSocketManager client packages (not served here): a client websocket that reads
// one JSON text message per invocation, {"methodName":"...","arguments":["<payload JSON>"]}, and calls
// the handler registered for the method (wire format: stubs/DeviceCloud/Hub.cs).
using System;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketManager.Common;

namespace WebSocketManager.Client
{
    public class Connection
    {
        readonly StringMethodInvocationStrategy _strategy;
        ClientWebSocket _socket;
        Task _handlers = Task.CompletedTask;

        public Connection(StringMethodInvocationStrategy strategy)
        {
            _strategy = strategy;
        }

        public bool IsWebSocketOpen => _socket?.State == WebSocketState.Open;

        /// <summary>
        /// Connects (a failure throws), then receives until the socket is closed by either side or
        /// drops; the returned Task completes only then.
        /// </summary>
        public async Task StartConnectionAsync(string uri, Action<ClientWebSocket> configure)
        {
            _socket = new ClientWebSocket();
            configure?.Invoke(_socket);
            await _socket.ConnectAsync(new Uri(uri), CancellationToken.None).ConfigureAwait(false);

            var buffer = new byte[8192];
            var message = new MemoryStream();
            try
            {
                while (_socket.State == WebSocketState.Open || _socket.State == WebSocketState.CloseSent)
                {
                    var result = await _socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).ConfigureAwait(false);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        if (_socket.State == WebSocketState.CloseReceived)
                            await _socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).ConfigureAwait(false);
                        break;
                    }
                    message.Write(buffer, 0, result.Count);
                    if (!result.EndOfMessage)
                        continue;
                    if (result.MessageType == WebSocketMessageType.Text)
                        Dispatch(Encoding.UTF8.GetString(message.ToArray()));
                    message.SetLength(0);
                }
            }
            catch (WebSocketException)
            {
                // The connection dropped: that ends it like a close.
            }
            finally
            {
                _socket.Dispose();
            }
        }

        /// <summary>Sends the close; the pending StartConnectionAsync completes when the server answers it.</summary>
        public async Task StopConnectionAsync()
        {
            if (_socket?.State == WebSocketState.Open)
                await _socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).ConfigureAwait(false);
        }

        /// <summary>
        /// Calls the handler of the invoked method with its arguments as strings, on a background
        /// thread; handlers run one after another in the order the messages came.
        /// </summary>
        void Dispatch(string text)
        {
            var invocation = JObject.Parse(text);
            var handler = _strategy.Find((string)invocation["methodName"]);
            if (handler == null)
                return;
            object[] arguments = (invocation["arguments"] as JArray ?? new JArray())
                .Select(a => a.Type == JTokenType.String ? (string)a : a.ToString(Formatting.None)).ToArray<object>();
            _handlers = _handlers.ContinueWith(_ => handler(arguments), TaskScheduler.Default);
        }
    }
}
