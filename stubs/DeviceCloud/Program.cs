// Stand-in for the device cloud server (not the real service): starts the sign-in service, the REST API of
// Endpoints.cs and the /wsDeviceUpdates websocket on a loopback url, with fresh in-memory state seeded
// from seed.json. CloudServer.Start serves tests in process; Main runs it until killed.
using DeviceCloud;

public static class CloudServer
{
    /// <summary>Builds and starts a server on url (e.g. "http://127.0.0.1:5080") with its own state.</summary>
    public static WebApplication Start(string url, string seedFile = null)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        builder.WebHost.UseUrls(url);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.Services.Configure<HostOptions>(o => o.ShutdownTimeout = TimeSpan.FromSeconds(2));
        var cloud = new Cloud(seedFile ?? Path.Combine(Path.GetDirectoryName(typeof(CloudServer).Assembly.Location), "seed.json"));
        builder.Services.AddSingleton(cloud);   // its state, for tests that look at what the server and its devices hold
        var app = builder.Build();
        app.Lifetime.ApplicationStopping.Register(cloud.Dispose);
        app.UseWebSockets();
        Endpoints.Map(app, cloud);
        Hub.Map(app, cloud);
        Task.Run(() => app.StartAsync()).GetAwaiter().GetResult();
        return app;
    }

    public static void Main(string[] args)
    {
        string url = "http://127.0.0.1:5080", seed = null;
        for (int i = 0; i < args.Length; i++)
            if (args[i] == "--urls" && i + 1 < args.Length) url = args[++i];
            else if (args[i].StartsWith("--urls=")) url = args[i]["--urls=".Length..];
            else if (args[i] == "--seed" && i + 1 < args.Length) seed = args[++i];   // another seed file (e.g. a device reporting an error)
        var app = Start(url, seed);
        Console.WriteLine("DeviceCloud stand-in listening on " + url);
        app.WaitForShutdown();
    }
}
