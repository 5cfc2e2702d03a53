using System.Net;
using System.Net.Http.Headers;
using System.Text.Json.Nodes;
using System.Net.Sockets;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using PhoneHost;

// One app at a time: the phone host is the process's Xamarin.Forms platform.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace alraBex.Tests;

/// <summary>
/// A run as the README describes it: the DeviceCloud stand-in on a free loopback port, and the app on the phone host
/// pointed at it, with its own settings file.
/// </summary>
public sealed class Session : IDisposable
{
    public WebApplication Cloud { get; }
    public Phone Phone { get; private set; }
    public string SettingsFile { get; }

    public Session(bool withCloud = true, string settingsFile = null, string seedFile = null)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        SettingsFile = settingsFile ?? Path.GetTempFileName();
        Environment.SetEnvironmentVariable("ALRABEX_SETTINGS", SettingsFile);
        Environment.SetEnvironmentVariable("ALRABEX_API", url);
        Environment.SetEnvironmentVariable("ALRABEX_WS", url.Replace("http", "ws"));
        if (withCloud)
            Cloud = CloudServer.Start(url, seedFile);
        Phone = Phone.Start();
    }

    public string Do(string command) => Phone.Do(command);

    public string WaitFor(string text, double seconds = 20) => Phone.WaitFor(text, seconds);

    /// <summary>Logs in from the login page and waits for the device list (or for what a refused login shows).</summary>
    public string LogIn(string email, string password, string expect = "DeviceList")
    {
        Do("type Email " + email);
        Do("type Password " + password);
        Do("tap Log in");
        return WaitFor(expect);
    }

    /// <summary>Another client of the cloud (a second phone, a browser) as a seed user: its REST API with that user's token.</summary>
    public static async Task<HttpClient> Api(string email, string password)
    {
        var http = new HttpClient { BaseAddress = new Uri(Environment.GetEnvironmentVariable("ALRABEX_API")) };
        var token = await http.PostAsync("/connect/token", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["grant_type"] = "password", ["username"] = email, ["password"] = password, ["client_id"] = "alraBex"
        }));
        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer",
            (string)JsonNode.Parse(await token.Content.ReadAsStringAsync())["access_token"]);
        return http;
    }

    /// <summary>What the server and its devices hold (the DeviceCloud stand-in's state).</summary>
    public DeviceCloud.Cloud State => Cloud.Services.GetRequiredService<DeviceCloud.Cloud>();

    /// <summary>A device reports changed status fields: the server stores them and pushes them to its users.</summary>
    public void Report(string deviceId, JsonObject changes)
    {
        var state = State;
        lock (state.Gate)
            state.Changed(state.Devices[deviceId], changes);
    }

    /// <summary>Points the app's websockets at a server that refuses every connect (503); tries[0] counts the connects.</summary>
    public static int[] RefuseWebsockets()
    {
        var refusing = new TcpListener(IPAddress.Loopback, 0);
        refusing.Start();
        var tries = new int[1];
        _ = Task.Run(async () =>
        {
            while (true)
                using (var client = await refusing.AcceptTcpClientAsync())
                {
                    Interlocked.Increment(ref tries[0]);
                    var stream = client.GetStream();
                    _ = await stream.ReadAsync(new byte[4096]);   // the request, whatever its length
                    await stream.WriteAsync("HTTP/1.1 503 Service Unavailable\r\nContent-Length: 0\r\n\r\n"u8.ToArray());
                }
        });
        Environment.SetEnvironmentVariable("ALRABEX_WS", "ws://127.0.0.1:" + ((IPEndPoint)refusing.LocalEndpoint).Port);
        return tries;
    }

    /// <summary>Closes the app and starts it again, as a user would, on the same settings and server.</summary>
    public string Restart()
    {
        Phone.Dispose();
        Phone = Phone.Start();
        return Phone.Screen();
    }

    public void Dispose()
    {
        Phone.Dispose();
        Cloud?.StopAsync().Wait();
        File.Delete(SettingsFile);
    }
}
