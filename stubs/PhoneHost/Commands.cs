// Stand-in for the phone and its Xamarin.Forms platform (no renderer): the user's hands. Phone runs the text
// commands (tap, type, answer, back, menu, swipe, pull, scan...) on the main thread, lets the main queue settle and
// returns the screen; it is also the API the tests drive the app with.
using System.Collections.Concurrent;
using System.Reflection;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneHost;

public sealed partial class Phone : IDisposable
{
    static readonly object initLock = new();
    static readonly SemaphoreSlim onePhone = new(1, 1);
    static readonly ConcurrentQueue<string> notes = new();
    static MainThreadQueue main;
    bool disposed;

    public const string Help = "commands: show | tap <text> [#n] | swipe <text> | type <field> <text> | enter <field> | answer <button> | "
                               + "back | menu | pull | scan <text> | wait <seconds> | quit";

    /// <summary>The running app.</summary>
    public Application App { get; private set; }

    /// <summary>Something the platform did that has no place on the screen (opened a URI, quit); shown until the next command.</summary>
    internal static void Note(string text) => notes.Enqueue(text);

    /// <summary>Starts the platform (once per process) and a fresh app on it. One phone at a time per process: Dispose it.</summary>
    public static Phone Start(Func<Application> createApp)
    {
        if (!onePhone.Wait(TimeSpan.FromMinutes(5)))
            throw new TimeoutException("another Phone is still running in this process; Dispose it first");
        try
        {
            lock (initLock)
                if (main == null)
                {
                    main = new MainThreadQueue();
                    main.Invoke(() => { Renderer.Init(main); return 0; });
                }
            while (main.Crashes.TryDequeue(out _)) { }
            notes.Clear();
            var phone = new Phone();
            main.Invoke(() =>
            {
                ShownMessages.Clear();
                var app = createApp();
                Renderer.Attach(app);
                app.SendStart();
                return phone.App = app;
            });
            main.Settle();
            return phone;
        }
        catch
        {
            onePhone.Release();
            throw;
        }
    }

    /// <summary>The app is closed: its pages get Disappearing, it gets OnSleep, and the next Phone may start.</summary>
    public void Dispose()
    {
        if (disposed) return;
        disposed = true;
        try { main.Invoke(() => { Renderer.Close(); App.SendSleep(); return 0; }); main.Settle(100, 1000); }
        finally { onePhone.Release(); }
    }

    /// <summary>The current screen as text (no waiting).</summary>
    public string Screen() => main.Invoke(() =>
        new ScreenText().Render(notes.ToArray().Concat(main.Crashes.Select(e => $"! crash: {e.GetType().Name}: {e.Message}"))));

    /// <summary>Polls the screen until it contains text; returns it, or throws with the screen when time runs out.</summary>
    public string WaitFor(string text, double seconds = 10)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        for (; ; Thread.Sleep(100))
        {
            var screen = Screen();
            if (screen.Contains(text)) return screen;
            if (DateTime.UtcNow > end) throw new TimeoutException($"\"{text}\" did not appear within {seconds} s. Screen:\n{screen}");
        }
    }

    /// <summary>Runs one command line, lets the main thread settle, and returns the screen (with "! ..." first on an error).</summary>
    public string Do(string command)
    {
        while (main.Crashes.TryDequeue(out _)) { }
        notes.Clear();
        var line = command.Trim();
        int space = line.IndexOf(' ');
        var verb = (space < 0 ? line : line[..space]).ToLowerInvariant();
        var rest = space < 0 ? "" : Unquote(line[(space + 1)..].Trim());
        string error = null;
        try
        {
            if (verb == "wait")
                Thread.Sleep(TimeSpan.FromSeconds(double.Parse(rest, System.Globalization.CultureInfo.InvariantCulture)));
            else if (verb is not ("show" or "" or "quit"))
            {
                error = main.Invoke(() => Run(verb, rest));
                // What the user means may still be on its way (an animation, a page being pushed): look again, as a user would.
                for (var end = Environment.TickCount64 + 5000; error != null && error.StartsWith("no") && Environment.TickCount64 < end;)
                {
                    main.Settle();
                    Thread.Sleep(200);
                    error = main.Invoke(() => Run(verb, rest));
                }
            }
        }
        catch (Exception e)
        {
            error = $"{verb} failed: {e.GetType().Name}: {e.Message}";
            Console.Error.WriteLine("phone: " + e);
        }
        main.Settle();
        return (error == null ? "" : "! " + error + "\n") + Screen();
    }

    static string Run(string verb, string arg)
    {
        var screen = new ScreenText();
        switch (verb)
        {
            case "tap":
                // "tap <text> #n" taps the n-th of several that read the same (e.g. two "plus.svg").
                int nth = 1;
                if (System.Text.RegularExpressions.Regex.Match(arg, @"^(.+) #(\d+)$") is { Success: true } m2)
                    (arg, nth) = (m2.Groups[1].Value, int.Parse(m2.Groups[2].Value));
                foreach (var item in Matches(screen.Header.Concat(screen.Items), arg))
                    if (TapAction(item, screen) is Action tap && --nth == 0) { tap(); return null; }
                if (Snackbar(arg) is ShownMessage m) { _ = m.Press(); return null; }
                return $"nothing to tap reads \"{arg}\"";
            case "swipe":
                foreach (var item in Matches(screen.Items, arg))
                {
                    var list = Ancestors(item.Element).FirstOrDefault(a => a.GetType().Name == "SfListView");
                    if (list == null) continue;
                    var row = Ancestors(item.Element).TakeWhile(a => a != list).LastOrDefault(a => a.BindingContext != list.BindingContext);
                    list.GetType().GetMethod("SwipeItem").Invoke(list, new[] { row?.BindingContext ?? item.Element.BindingContext });
                    return null;
                }
                return $"no list row reads \"{arg}\"";
            case "type": return Type(screen, arg);
            case "enter":
                switch (Field(screen, arg, false) ?? Field(screen, arg, true))
                {
                    case Entry en: en.SendCompleted(); return null;
                    case SearchBar sb: ((ISearchBarController)sb).OnSearchButtonPressed(); return null;
                    default: return $"no entry \"{arg}\"";
                }
            case "answer": return Answer(arg);
            case "back": return Back();
            case "menu":
                if (screen.Chain.OfType<FlyoutPage>().FirstOrDefault() is not FlyoutPage flyout) return "this page has no menu";
                flyout.IsPresented = true;
                return null;
            case "pull":
                var pullable = Find(screen.Leaf, e => e.GetType().Name == "SfPullToRefresh" || e is ListView { IsPullToRefreshEnabled: true }, true);
                if (pullable is ListView lv) lv.BeginRefresh();
                else if (pullable != null) pullable.GetType().GetMethod("StartRefresh").Invoke(pullable, null);
                else return "nothing to pull on this page";
                return null;
            case "scan":
                var scanner = Find(screen.Leaf, e => e.GetType().Name == "ZXingScannerView", false);
                if (scanner == null) return "no camera view on this page";
                var raise = scanner.GetType().GetMethod("RaiseScanResult");
                var resultType = raise.GetParameters()[0].ParameterType; // ZXing.Result(text, rawBytes, resultPoints, format)
                var ctor = resultType.GetConstructors().First(c => c.GetParameters().Length == 4 && c.GetParameters()[0].ParameterType == typeof(string));
                var format = Enum.Parse(ctor.GetParameters()[3].ParameterType, "QR_CODE");
                raise.Invoke(scanner, new[] { ctor.Invoke(new[] { arg, null, null, format }) });
                return null;
            default:
                return $"unknown command \"{verb}\". {Help}";
        }
    }

    /// <summary>Items whose text is arg: exact first, then ignoring case, then containing it, then whose printed line contains it.</summary>
    static IEnumerable<Item> Matches(IEnumerable<Item> items, string arg)
    {
        var all = items.ToList();
        return all.Where(i => i.Texts.Contains(arg))
            .Concat(all.Where(i => i.Texts.Any(t => string.Equals(t.Trim(), arg, StringComparison.OrdinalIgnoreCase))))
            .Concat(all.Where(i => i.Texts.Any(t => t.Contains(arg, StringComparison.OrdinalIgnoreCase))))
            .Concat(all.Where(i => i.Line.Contains(arg, StringComparison.OrdinalIgnoreCase)))
            .Distinct();
    }

    static IEnumerable<Element> Ancestors(Element e)
    {
        for (var p = e.Parent; p != null && p is not Application; p = p.Parent) yield return p;
    }

    /// <summary>What a tap on the item does: its toolbar item or tab, else the first button, tap recognizer, list cell, check box, switch or radio button up from it.</summary>
    static Action TapAction(Item item, ScreenText screen)
    {
        switch (item.Element)
        {
            case ToolbarItem t: return ((IMenuItemController)t).IsEnabled ? ((IMenuItemController)t).Activate : null;
            case Page tab when tab.Parent is MultiPage<Page> tabs: return () => tabs.CurrentPage = tab;
        }
        for (var e = item.Element; e != null && e is not Page; e = e.Parent)
            switch (e)
            {
                case VisualElement { IsEnabled: false }: return null;
                case Button b: return b.SendClicked;
                case RadioButton r: return () => r.IsChecked = true;
                case CheckBox c: return () => c.IsChecked = !c.IsChecked;
                case Switch s: return () => s.IsToggled = !s.IsToggled;
                case View v when v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList() is { Count: > 0 } taps:
                    return () => taps.ForEach(t => t.SendTapped(v));
                case Cell c when c.Parent is ListView lv && screen.Cells.TryGetValue(c, out var at):
                    if (at.Index < 0) return null; // a group header
                    return at.Group < 0 ? () => lv.NotifyRowTapped(at.Index, c) : () => lv.NotifyRowTapped(at.Group, at.Index, c);
            }
        return null;
    }

    static ShownMessage Snackbar(string button) =>
        ShownMessages.Open.LastOrDefault(m => string.Equals(m.ActionButtonText, button, StringComparison.OrdinalIgnoreCase));

    static string Type(ScreenText screen, string arg)
    {
        // The field is the longest leading run of words that names one exactly (a quoted field is taken as is).
        string field = null, text = "";
        Element input = null;
        if (arg.StartsWith('"') && arg.IndexOf('"', 1) is int close && close > 0)
        {
            field = arg[1..close];
            text = arg[(close + 1)..].TrimStart();
            input = Field(screen, field, false) ?? Field(screen, field, true);
        }
        else
        {
            var words = arg.Split(' ');
            for (int n = words.Length; n >= 1 && input == null; n--)
                input = Field(screen, field = string.Join(' ', words[..n]), false);
            if (input == null) input = Field(screen, field = words[0], true);
            if (input != null) text = arg.Length > field.Length ? arg[(field.Length + 1)..] : "";
        }
        switch (input)
        {
            case null: return $"no field \"{field}\"";
            case VisualElement { IsEnabled: false }: return $"field \"{field}\" is disabled";
            case InputView iv:
                iv.Text = iv.MaxLength >= 0 && text.Length > iv.MaxLength ? text[..iv.MaxLength] : text;
                return null;
            case Picker p:
                int i = p.Items.ToList().FindIndex(x => string.Equals(x, text, StringComparison.OrdinalIgnoreCase));
                if (i < 0) i = p.Items.ToList().FindIndex(x => x.Contains(text, StringComparison.OrdinalIgnoreCase));
                if (i < 0) return $"picker \"{field}\" has no item \"{text}\" ({string.Join(" | ", p.Items)})";
                p.SelectedIndex = i;
                return null;
            default: return $"\"{field}\" is not a field";
        }
    }

    static bool IsInput(Element e) => e is InputView || e is Picker;

    /// <summary>An entry, editor, search bar or picker by placeholder or title, by a hint or helper label before it, or by x:Name.</summary>
    static Element Field(ScreenText screen, string name, bool loose)
    {
        bool Named(string t) => t != null && (loose ? t.Contains(name, StringComparison.OrdinalIgnoreCase)
                                                    : string.Equals(t.Trim(), name, StringComparison.OrdinalIgnoreCase));
        var items = screen.Items;
        var byPlaceholder = items.FirstOrDefault(i => IsInput(i.Element) && i.Texts.Any(Named));
        if (byPlaceholder != null) return byPlaceholder.Element;
        for (int k = 0; k < items.Count; k++)
        {
            if (items[k].Element is not Label label || !Named(ScreenText.LabelText(label))) continue;
            var layout = Ancestors(label).FirstOrDefault(a => a.GetType().Name == "SfTextInputLayout");
            var input = layout != null ? ((IElementController)layout).Descendants().FirstOrDefault(IsInput)
                                       : items.Skip(k + 1).Select(i => i.Element).FirstOrDefault(IsInput);
            if (input != null) return input;
        }
        if (loose) return null;
        foreach (var page in Enumerable.Reverse(screen.Chain))
        {
            if ((FindByName(page, name) ?? Find(page, e => e.StyleId == name, false)) is Element byName && IsInput(byName)) return byName;
            if (page.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(page) is Element f && IsInput(f)) return f;
        }
        return null;
    }

    static Element FindByName(Page page, string name)
    {
        try { return page.FindByName(name) as Element; }
        catch (InvalidOperationException) { return null; } // a page built in code has no name scope
    }

    /// <summary>The first element in tree order (list rows included) that matches.</summary>
    static Element Find(Element root, Func<Element, bool> match, bool visibleOnly)
    {
        if (root == null || visibleOnly && root is VisualElement { IsVisible: false }) return null;
        if (match(root)) return root;
        var children = root is ListView lv
            ? ((ITemplatedItemsView<Cell>)lv).TemplatedItems.OfType<ViewCell>().Select(c => (Element)c.View)
            : ((IElementController)root).LogicalChildren;
        foreach (var child in children)
            if (Find(child, match, visibleOnly) is Element found) return found;
        return null;
    }

    static string Answer(string button)
    {
        Action answer = null;
        lock (Renderer.Dialogs)
            for (int k = Renderer.Dialogs.Count - 1; k >= 0 && answer == null; k--)
            {
                switch (Renderer.Dialogs[k])
                {
                    case AlertArguments a when Same(a.Accept, button): answer = () => a.SetResult(true); break;
                    case AlertArguments a when Same(a.Cancel, button): answer = () => a.SetResult(false); break;
                    case ActionSheetArguments s when ScreenText.ActionSheetButtons(s).FirstOrDefault(b => Same(b, button)) is string b:
                        answer = () => s.SetResult(b); break;
                    default: continue;
                }
                Renderer.Dialogs.RemoveAt(k);
            }
        if (answer == null && Snackbar(button) is ShownMessage m) answer = () => _ = m.Press();
        if (answer == null) return $"no open alert, action sheet or snackbar has a button \"{button}\"";
        answer();
        return null;
    }

    static bool Same(string a, string b) => a != null && string.Equals(a.Trim(), b, StringComparison.OrdinalIgnoreCase);

    /// <summary>The phone's back button: closes the newest dialog, else pops the top modal page, else closes the menu, else goes back in the page.</summary>
    static string Back()
    {
        object dialog = null;
        lock (Renderer.Dialogs)
            if (Renderer.Dialogs.Count > 0) { dialog = Renderer.Dialogs[^1]; Renderer.Dialogs.RemoveAt(Renderer.Dialogs.Count - 1); }
        switch (dialog)
        {
            case AlertArguments a: a.SetResult(false); return null;
            case ActionSheetArguments s: s.SetResult(s.Cancel); return null;
        }
        var mainPage = Application.Current?.MainPage;
        if (mainPage == null) return "no page";
        var modals = mainPage.Navigation.ModalStack;
        if (modals.Count > 0)
        {
            if (!modals[^1].SendBackButtonPressed()) _ = mainPage.Navigation.PopModalAsync();
            return null;
        }
        if (mainPage is FlyoutPage { IsPresented: true } flyout) { flyout.IsPresented = false; return null; }
        if (!mainPage.SendBackButtonPressed()) Note("back: nothing to go back to (the app would close)");
        return null;
    }

    static string Unquote(string s) => s.Length >= 2 && s[0] == '"' && s[^1] == '"' && s.IndexOf('"', 1) == s.Length - 1 ? s[1..^1] : s;
}
