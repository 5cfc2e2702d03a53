// Stand-in for the phone and its Xamarin.Forms platform (no renderer): the main thread with its queue and
// SynchronizationContext, Device.PlatformServices, the ticker that drives animations, the system resources, and the
// work a renderer does for pages: marking elements platform-enabled, sending Appearing/Disappearing to the pages on
// screen, and keeping the alerts and action sheets a page asks for until they are answered.
using System.Diagnostics;
using System.Collections.Concurrent;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneHost;

/// <summary>The phone's main (UI) thread: one thread running the actions posted to it, in order.</summary>
public sealed class MainThreadQueue : SynchronizationContext
{
    readonly BlockingCollection<Action> queue = new();
    readonly Thread thread;
    int pending;
    long lastActivity = Environment.TickCount64;

    /// <summary>Run after every action, on the main thread (the renderer's turn).</summary>
    public Action AfterEach;
    /// <summary>Exceptions that escaped app code on the main thread (a real phone would crash).</summary>
    public readonly ConcurrentQueue<Exception> Crashes = new();

    public MainThreadQueue()
    {
        thread = new Thread(Run) { IsBackground = true, Name = "phone main thread" };
        thread.Start();
    }

    public bool IsMainThread => Thread.CurrentThread == thread;

    void Run()
    {
        SetSynchronizationContext(this);
        foreach (var action in queue.GetConsumingEnumerable())
        {
            Execute(action);
            Execute(AfterEach);
            Interlocked.Decrement(ref pending);
            lastActivity = Environment.TickCount64;
        }
    }

    void Execute(Action action)
    {
        try { action?.Invoke(); }
        catch (Exception e) { Crashes.Enqueue(e); Console.Error.WriteLine("phone: unhandled exception on the main thread: " + e); }
    }

    public void Enqueue(Action action)
    {
        Interlocked.Increment(ref pending);
        lastActivity = Environment.TickCount64;
        queue.Add(action);
    }

    public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));
    public override void Send(SendOrPostCallback d, object state) => Invoke(() => { d(state); return 0; });
    public override SynchronizationContext CreateCopy() => this;

    /// <summary>Runs f on the main thread and waits for its result (exceptions are rethrown to the caller).</summary>
    public T Invoke<T>(Func<T> f)
    {
        if (IsMainThread) return f();
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Enqueue(() => { try { done.SetResult(f()); } catch (Exception e) { done.SetException(e); } });
        return done.Task.GetAwaiter().GetResult();
    }

    /// <summary>Waits until nothing has run on the main thread for quietMs, or maxMs has passed.</summary>
    public void Settle(int quietMs = 300, int maxMs = 5000)
    {
        var end = Environment.TickCount64 + maxMs;
        while (Environment.TickCount64 < end
               && (Volatile.Read(ref pending) > 0 || HttpWatch.Active > 0 || PhoneTicker.Running
                   || Environment.TickCount64 - Interlocked.Read(ref lastActivity) < quietMs))
            Thread.Sleep(20);
    }
}

/// <summary>Counts the HTTP requests under way in the process (the app's server calls), from the runtime's own
/// HttpClient diagnostics, so that a command settles only once the answers it asked for have come back.</summary>
sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
{
    static int active;
    public static int Active => Volatile.Read(ref active);
    public static void Start() => DiagnosticListener.AllListeners.Subscribe(new HttpWatch());

    public void OnNext(DiagnosticListener listener)
    {
        if (listener.Name == "HttpHandlerDiagnosticListener") listener.Subscribe(this);
    }

    public void OnNext(KeyValuePair<string, object> e)
    {
        if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref active);
        else if (e.Key == "System.Net.Http.HttpRequestOut.Stop") Interlocked.Decrement(ref active);
    }

    public void OnCompleted() { }
    public void OnError(Exception error) { }
}

/// <summary>Device.PlatformServices of the phone stand-in.</summary>
sealed class PlatformServices(MainThreadQueue main) : IPlatformServices
{
    static readonly HashSet<Timer> timers = new();

    public bool IsInvokeRequired => !main.IsMainThread;
    public string RuntimePlatform => "PhoneHost";
    public OSAppTheme RequestedTheme => OSAppTheme.Light;
    public void BeginInvokeOnMainThread(Action action) => main.Enqueue(action);
    public Ticker CreateTicker() => new PhoneTicker(main);
    public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
    public string GetHash(string input) => GetMD5Hash(input);
    public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
    public Color GetNamedColor(string name) => Color.Default;
    public IIsolatedStorageFile GetUserStoreForApplication() => new AppStore();
    public void OpenUriAction(Uri uri) => Phone.Note("opened " + uri);
    public void QuitApplication() => Phone.Note("the app quit");
    public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new(new Size(100, 20));

    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
    {
        NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22,
        NamedSize.Body => 16, NamedSize.Caption => 12, NamedSize.Title => 24, NamedSize.Subtitle => 16, _ => 14,
    };

    public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
    {
        using var http = new HttpClient();
        return new MemoryStream(await http.GetByteArrayAsync(uri, cancellationToken));
    }

    public void StartTimer(TimeSpan interval, Func<bool> callback)
    {
        Timer timer = null;
        timer = new Timer(_ => main.Enqueue(() =>
        {
            if (callback()) timer.Change(interval, Timeout.InfiniteTimeSpan);
            else lock (timers) { timers.Remove(timer); timer.Dispose(); }
        }));
        lock (timers) timers.Add(timer);
        timer.Change(interval, Timeout.InfiniteTimeSpan);
    }
}

/// <summary>The app's private storage (the image cache of UriImageSource): a folder under the temp directory.</summary>
sealed class AppStore : IIsolatedStorageFile
{
    static readonly string root = Path.Combine(Path.GetTempPath(), "phonehost-store");
    static string Full(string path) => Path.Combine(root, path);
    public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
    public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
    public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
    public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
    public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
    public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
        Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
}

/// <summary>Animation ticks every 16 ms on the main thread while an animation runs.</summary>
sealed class PhoneTicker(MainThreadQueue main) : Ticker
{
    Timer timer;
    /// <summary>An animation is running: a command is not done before it ends, however late its ticks come.</summary>
    public static volatile bool Running;
    protected override void EnableTimer()
    {
        Running = true;
        timer ??= new Timer(_ => main.Enqueue(() => SendSignals()), null, 16, 16);
    }
    protected override void DisableTimer() { Running = false; timer?.Dispose(); timer = null; }
}

sealed class PhoneDeviceInfo : DeviceInfo
{
    public override Size PixelScreenSize => new(1080, 1920);
    public override Size ScaledScreenSize => new(360, 640);
    public override double ScalingFactor => 3;
}

public sealed class SystemResourcesProvider : ISystemResourcesProvider
{
    public IResourceDictionary GetSystemResources() => new ResourceDictionary();
}

/// <summary>What a renderer would do for the app's pages.</summary>
static class Renderer
{
    public static readonly List<object> Dialogs = new(); // AlertArguments / ActionSheetArguments, oldest first
    static List<Page> appeared = new();
    static readonly object subscriber = new();

    public static void Init(MainThreadQueue main)
    {
        HttpWatch.Start();
        Device.PlatformServices = new PlatformServices(main);
        Device.Info = new PhoneDeviceInfo();
        Device.SetIdiom(TargetIdiom.Phone);
        Device.SetFlags(Array.Empty<string>());
        Xamarin.Forms.Internals.Registrar.ExtraAssemblies = new[] { typeof(Xamarin.Forms.Xaml.Extensions).Assembly }; // its [Dependency] types (the resources loader) are scanned
        DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
        MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (_, a) => { lock (Dialogs) Dialogs.Add(a); });
        MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (_, a) => { lock (Dialogs) Dialogs.Add(a); });
        MessagingCenter.Subscribe<Page, bool>(subscriber, Page.BusySetSignalName, (_, _) => { });
        main.AfterEach = SyncPages;
    }

    /// <summary>Attaches the renderer to a new app: every element in it, and every one joining later, is platform-enabled.</summary>
    public static void Attach(Application app)
    {
        lock (Dialogs) Dialogs.Clear();
        appeared = new();
        app.DescendantAdded += (_, e) => { if (e.Element is VisualElement v) v.IsPlatformEnabled = true; }; // raised for each descendant
        // A new main page replaces the old one at once, as a platform's SetPage does: the old pages disappear then.
        app.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(Application.MainPage)) SyncPages(); };
        Enable(app);
    }

    public static void Enable(Element e)
    {
        if (e is VisualElement v && !v.IsPlatformEnabled) v.IsPlatformEnabled = true;
        foreach (var child in ((IElementController)e).LogicalChildren) Enable(child);
        if (e is FlyoutPage f) { if (f.Flyout != null) Enable(f.Flyout); if (f.Detail != null) Enable(f.Detail); }
    }

    /// <summary>The page shown full screen: the top modal page, else the main page.</summary>
    public static Page TopPage()
    {
        var app = Application.Current;
        if (app?.MainPage == null) return null;
        var modals = app.MainPage.Navigation.ModalStack;
        return modals.Count > 0 ? modals[^1] : app.MainPage;
    }

    /// <summary>The pages on screen, outermost first: the top page, then the current page of each container in it.</summary>
    public static List<Page> Chain(Page page = null)
    {
        var chain = new List<Page>();
        for (var p = page ?? TopPage(); p != null;)
        {
            chain.Add(p);
            p = p switch
            {
                FlyoutPage f => f.IsPresented ? f.Flyout : f.Detail,
                IPageContainer<Page> c => c.CurrentPage,
                _ => null,
            };
        }
        return chain;
    }

    /// <summary>The app is closed: the pages on screen leave it, as they do when a phone closes an app.</summary>
    public static void Close()
    {
        foreach (var p in Enumerable.Reverse(appeared)) p.SendDisappearing();
        appeared = null;
    }

    /// <summary>After each main-thread action: pages that left the screen disappear, pages that came on it appear.</summary>
    static void SyncPages()
    {
        if (Application.Current == null || appeared == null) return;
        var now = new List<Page>();
        Visible(TopPage(), now);
        // A popup (SfPopupLayout's page) lies over the page under it, which stays on screen.
        var modals = Application.Current.MainPage?.Navigation.ModalStack ?? new List<Page>();
        for (int k = modals.Count - 1; k >= 0 && modals[k].GetType().Name == "PopupPage"; k--)
            Visible(k > 0 ? modals[k - 1] : Application.Current.MainPage, now);
        foreach (var p in appeared.Except(now).Reverse()) p.SendDisappearing();
        foreach (var p in now.Except(appeared)) { Enable(p); p.SendAppearing(); }
        appeared = now;
    }

    static void Visible(Page p, List<Page> into)
    {
        if (p == null) return;
        into.Add(p);
        if (p is FlyoutPage f) { if (f.IsPresented) Visible(f.Flyout, into); Visible(f.Detail, into); }
        else if (p is IPageContainer<Page> c) Visible(c.CurrentPage, into);
    }
}
