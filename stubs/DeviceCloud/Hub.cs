// Stand-in for the device cloud server (not the real service): the websocket /wsDeviceUpdates. Bearer header;
// "?resArray=1&globalUpdates=2" is the user's feed (updateStatus with all the user's devices on connect, then
// changes and the service-access / system messages), "?deviceId=X&byDev=1&Lang=xx" one device's sensor rows
// (updateDeviceData, whenever its values change: the app loads them itself first). One text frame per push: {"methodName":"...","arguments":["<payload JSON>"]}.
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Channels;

namespace DeviceCloud;

/// <summary>One open socket; DeviceId is null on the global feed. Frames queue in Out and are sent in order.</summary>
public class Conn
{
    public string UserId, DeviceId;
    public readonly Channel<string> Out = Channel.CreateUnbounded<string>();
}

public static class Hub
{
    public static void Map(WebApplication app, Cloud cloud)
    {
        app.Map("/wsDeviceUpdates", async (HttpContext c) =>
        {
            if (!c.WebSockets.IsWebSocketRequest) { c.Response.StatusCode = 400; return; }
            var conn = new Conn();
            lock (cloud.Gate)
            {
                var u = cloud.Auth(c);
                if (u == null) { c.Response.StatusCode = 401; return; }
                conn.UserId = u.Id;
                string deviceId = c.Request.Query["deviceId"];
                if (string.IsNullOrEmpty(deviceId))
                    conn.Out.Writer.TryWrite(Cloud.Frame("updateStatus", new JsonArray(cloud.Links.Where(l => l.UserId == u.Id).Select(l => (JsonNode)cloud.View(l)).ToArray())));
                else
                {
                    if (!cloud.Devices.TryGetValue(deviceId, out var d)) { c.Response.StatusCode = 404; return; }
                    if (cloud.LinkOf(u, d)?.IsConfirmed != true && !u.Has(Cloud.StaffRoles)) { c.Response.StatusCode = 403; return; }
                    conn.DeviceId = d.DeviceId;
                }
                cloud.Conns.Add(conn);
            }
            using var stop = CancellationTokenSource.CreateLinkedTokenSource(c.RequestAborted, app.Lifetime.ApplicationStopping);
            Task sending = Task.CompletedTask;
            try
            {
                using var ws = await c.WebSockets.AcceptWebSocketAsync();
                sending = Task.Run(async () =>
                {
                    try
                    {
                        await foreach (var frame in conn.Out.Reader.ReadAllAsync(stop.Token))
                            await ws.SendAsync(Encoding.UTF8.GetBytes(frame), WebSocketMessageType.Text, true, stop.Token);
                        if (ws.State is WebSocketState.Open or WebSocketState.CloseReceived)
                            await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", stop.Token);
                    }
                    catch (Exception) { }   // the socket dropped or the server stops
                });
                var buffer = new byte[4096];
                while (true)
                {
                    var r = await ws.ReceiveAsync(buffer, stop.Token);   // client messages are not used
                    if (r.MessageType == WebSocketMessageType.Close) break;
                }
                conn.Out.Writer.TryComplete();   // the send loop answers the close
                await sending;
            }
            catch (Exception) { }
            finally
            {
                lock (cloud.Gate) cloud.Conns.Remove(conn);
                conn.Out.Writer.TryComplete();
                stop.Cancel();
                await sending;
            }
        });
    }
}
