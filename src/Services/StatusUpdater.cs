using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using alraBex.Helpers;
using WebSocketManager.Client;
using WebSocketManager.Common;

namespace alraBex.Services
{
    /// <summary>
    /// Process-wide websocket client for live device updates. All state is static, so there is a
    /// single connection and a single handler table for the whole app.
    /// </summary>
    public class StatusUpdater
    {
        static WebSocketManager.Client.Connection _connection;
        static StringMethodInvocationStrategy _strategy = new StringMethodInvocationStrategy();

        static bool requestDisconnect = false;
        static bool wsConnecting = false;
        static bool wsConnected = false;

        public static bool IsConnected => wsConnected;

        public delegate void OnReconnectHandler(bool connected);
        public static Action OnReconnect = null;

        public static async void Disconnect()
        {
            try
            {
                // Set before stopping so the ConnectToWebSocket loop exits instead of starting
                // another attempt.
                requestDisconnect = true;
                if (_connection?.IsWebSocketOpen ?? false)
                    await _connection?.StopConnectionAsync();
            }
            catch { }
            finally
            {
                // The connection and wsConnecting are left to the loop, which clears them when it
                // ends; clearing them here would let Connect start a second loop beside it.
                wsConnected = false;
            }
        }

        public static async void Reconnect()
        {
            Disconnect();
            WaitReconnect();
        }

        public static async void WaitReconnect()
        {
            // Waits at most 9 polls of 10 ms (about 90 ms) for a pending connect to settle, then
            // calls Connect regardless; a loop still running then reconnects by itself.
            var delayCount = 10;
            while (wsConnecting && --delayCount > 0)
                await Task.Delay(10);
            Connect();
        }

        public static void Connect()
        {
            requestDisconnect = false;
            // A loop that is still running (connecting, open or waiting) carries on with the
            // cleared flag, so a second one is started only when none runs.
            if (!wsConnecting && !(_connection?.IsWebSocketOpen ?? false))
            {
                ConnectToWebSocket();
            }
        }

        static Dictionary<string, Action<string>> methodHandlers = new Dictionary<string, Action<string>>();
        public static void OnMethod(string method, Action<string> handler)
        {
            if (!methodHandlers.ContainsKey(method))
            {
                // Registers with the strategy only once per method name. Later calls just replace
                // the handler in the dictionary, so re-subscribing swaps the callback rather than
                // stacking them.
                _strategy.On(method, (arguments) =>
                {
                    if (methodHandlers.ContainsKey(method))
                    {
                        // Any incoming message is what marks the link as connected, and
                        // OnReconnect fires on every message.
                        wsConnected = true;
                        MessageReconnect();
                        methodHandlers[method]?.Invoke(arguments[0] as string);
                    }
                });
            }
            methodHandlers[method] = handler;
        }

        private static void MessageReconnect()
        {
            OnReconnect?.Invoke();
        }

        private static async void ConnectToWebSocket()
        {
            // Keeps retrying until requestDisconnect is set. Exceptions from an attempt are
            // swallowed, and the loop carries on after the same two seconds.
            while (!requestDisconnect)
            {
                wsConnecting = true;
                wsConnected = false;
                // Listeners see wsConnected false here and can show the connecting state.
                MessageReconnect();
                try
                {
                    _connection = new Connection(_strategy);
                    Console.WriteLine($"WS Connecting... {Thread.CurrentThread.ManagedThreadId}");
                    // The token is read on every attempt, so a refreshed Settings.AccessToken is
                    // picked up on the next reconnect.
                    var header = new AuthenticationHeaderValue("Bearer", Settings.AccessToken);
                    await _connection.StartConnectionAsync(Constants.BaseWebsocketAddress + "/wsDeviceUpdates?resArray=1&globalUpdates=2", s => s.Options.SetRequestHeader("Authorization", header.ToString()));
                    if (!requestDisconnect)
                        await Task.Delay(2000);

                }
                catch
                {
                    if (!requestDisconnect)
                        await Task.Delay(2000);
                }
                finally
                {
                    _connection = null;
                }
            }
            wsConnected = false;
            wsConnecting = false;
        }
    }
}
