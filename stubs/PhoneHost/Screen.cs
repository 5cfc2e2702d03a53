// Stand-in for the phone and its Xamarin.Forms platform (no renderer): the screen as text. It walks the top page's
// logical tree and prints one line per visible element (labels, entries, buttons, switches, pickers, images by
// resource name, list rows), after a header with the page chain, toolbar items and tabs, and before the open
// alerts, action sheets, snackbars and toasts.
using System.Text;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneHost;

/// <summary>One printed line: the element it shows, its indent, its text, and the texts `tap` and `type` match.</summary>
sealed record Item(Element Element, int Depth, string Line, string[] Texts);

/// <summary>The text screen of the current page, as items (built on the main thread).</summary>
sealed class ScreenText
{
    public readonly List<Page> Chain = Renderer.Chain();
    public readonly List<Item> Header = new(); // toolbar items and tabs
    public readonly List<Item> Items = new();
    public readonly Dictionary<Cell, (int Group, int Index)> Cells = new();

    public Page Leaf => Chain.Count > 0 ? Chain[^1] : null;

    public ScreenText()
    {
        foreach (var page in Chain)
        {
            foreach (var t in page.ToolbarItems)
                Header.Add(new Item(t, 0, $"[{t.Text}]", new[] { t.Text }));
            if (page is MultiPage<Page> tabs)
                foreach (var tab in tabs.Children)
                {
                    // A tab with no title shows its icon.
                    var icon = ImageName(tab.IconImageSource);
                    var name = string.IsNullOrEmpty(tab.Title) && icon != null ? $"<{icon}>" : tab.Title;
                    Header.Add(new Item(tab, 1, tab == tabs.CurrentPage ? $"*{name}*" : name, new[] { tab.Title, icon }.Where(t => !string.IsNullOrEmpty(t)).ToArray()));
                }
        }
        if (Leaf != null) Walk(Leaf is ContentPage c ? c.Content : Leaf, 0);
    }

    void Add(Element e, int depth, string line, params string[] texts) =>
        Items.Add(new Item(e, depth, line, texts.Where(t => !string.IsNullOrEmpty(t)).ToArray()));

    void Walk(Element e, int depth)
    {
        if (e == null || e is VisualElement { IsVisible: false }) return;
        if (e is VisualElement v) v.IsPlatformEnabled = true;
        string off = e is VisualElement { IsEnabled: false } ? " (disabled)" : "";
        switch (e)
        {
            case Label l:
                var text = LabelText(l);
                if (!string.IsNullOrEmpty(text)) Add(e, depth, OneLine(text), text);
                return;
            case Button b:
                var image = ImageName(b.ImageSource);
                // When the button has text, only the text is printed and its image is left out,
                // whereas a Xamarin.Forms button on a device draws both the image and the text.
                // Either one still counts as a tap target.
                Add(e, depth, $"[{b.Text ?? (image == null ? "" : $"<{image}>")}]{off}", b.Text, image);
                return;
            case Entry en:
                Add(e, depth, $"Entry{Quoted(en.Placeholder)}: {(en.IsPassword ? Mask(en.Text) : en.Text)}{off}", en.Placeholder);
                return;
            case Editor ed:
                Add(e, depth, $"Editor{Quoted(ed.Placeholder)}: {OneLine(ed.Text)}{off}", ed.Placeholder);
                return;
            case SearchBar sb:
                Add(e, depth, $"Search{Quoted(sb.Placeholder)}: {sb.Text}{off}", sb.Placeholder);
                return;
            case Picker p:
                Add(e, depth, $"Picker{Quoted(p.Title)}: {(p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : "")}"
                              + $" ({string.Join(" | ", p.Items)}){off}", p.Title);
                return;
            case Switch s: Add(e, depth, $"Switch: {(s.IsToggled ? "on" : "off")}{off}"); return;
            case CheckBox cb: Add(e, depth, $"[{(cb.IsChecked ? "x" : " ")}]{off}"); return;
            // The date always prints as yyyy-MM-dd and the picker's Format property is ignored
            // here, whereas a Xamarin.Forms DatePicker on a device shows the date in its Format,
            // which defaults to the short date pattern.
            case DatePicker dp: Add(e, depth, $"Date: {dp.Date:yyyy-MM-dd}{off}"); return;
            // The time always prints as hours and minutes in a fixed hh:mm form, with no AM/PM,
            // and Format is ignored, whereas a Xamarin.Forms TimePicker on a device shows the time
            // in its Format, which defaults to the short time pattern.
            case TimePicker tp: Add(e, depth, $"Time: {tp.Time:hh\\:mm}{off}"); return;
            case Slider sl: Add(e, depth, $"Slider: {sl.Value} ({sl.Minimum}..{sl.Maximum}){off}"); return;
            case Stepper st: Add(e, depth, $"Stepper: {st.Value}{off}"); return;
            case ActivityIndicator { IsRunning: true }: Add(e, depth, "(busy)"); return;
            case ProgressBar pb: Add(e, depth, $"Progress: {pb.Progress:P0}"); return;
            case RadioButton r:
                var content = r.Content is View cv
                    ? string.Join(" ", Enumerable.Prepend(((IElementController)cv).Descendants(), cv).OfType<Label>().Select(LabelText))
                    : r.Content?.ToString();
                Add(e, depth, $"({(r.IsChecked ? "o" : " ")}) {content}{off}", content);
                return;
            case Image i:
                var name = ImageName(i.Source);
                if (!string.IsNullOrEmpty(name)) Add(e, depth, $"<{name}>", name);
                return;
            case ListView lv:
                if (lv.Header is View header) Walk(header, depth);
                var rows = ((ITemplatedItemsView<Cell>)lv).TemplatedItems;
                if (lv.IsGroupingEnabled)
                    for (int g = 0; g < rows.Count; g++)
                    {
                        var group = rows.GetGroup(g);
                        Row(group.HeaderContent, depth, (g, -1));
                        for (int i = 0; i < group.Count; i++) Row(group[i], depth + 1, (g, i));
                    }
                else
                    for (int i = 0; i < rows.Count; i++) Row(rows[i], depth, (-1, i));
                return;
        }
        // Children of a tappable group are indented under it.
        int inner = e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any() ? depth + 1 : depth;
        foreach (var child in ((IElementController)e).LogicalChildren) Walk(child, inner);
    }

    /// <summary>A list row: its first line starts with "- ", its views are indented under it.</summary>
    void Row(Cell cell, int depth, (int, int) index)
    {
        if (cell == null) return;
        Cells[cell] = index;
        int start = Items.Count;
        switch (cell)
        {
            case TextCell t: Add(cell, depth + 1, t.Detail == null ? t.Text : $"{t.Text} | {t.Detail}", t.Text, t.Detail); break;
            case SwitchCell s: Add(cell, depth + 1, $"{s.Text}: {(s.On ? "on" : "off")}", s.Text); break;
            case EntryCell en: Add(cell, depth + 1, $"{en.Label}: {en.Text}", en.Label, en.Placeholder); break;
            case ViewCell vc: Walk(vc.View, depth + 1); break;
        }
        if (Items.Count == start) Add(cell, depth + 1, "");
        Items[start] = Items[start] with { Depth = depth, Line = "- " + Items[start].Line };
    }

    public static string LabelText(Label l) =>
        l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text;

    /// <summary>An image by its resource name: the file, the part of a resource URI after "svg_icons.", else the source's own text.</summary>
    public static string ImageName(ImageSource source) => source switch
    {
        null => null,
        FileImageSource f => f.File,
        UriImageSource u => u.Uri == null ? null : AfterLast(u.Uri.OriginalString, "svg_icons."),
        _ => source.ToString(),
    };

    static string AfterLast(string s, string marker) => s.LastIndexOf(marker) is int i && i >= 0 ? s.Substring(i + marker.Length) : s;
    static string Quoted(string s) => string.IsNullOrEmpty(s) ? "" : $" \"{s}\"";
    static string Mask(string s) => new('*', s?.Length ?? 0);
    static string OneLine(string s) => s?.Trim().Replace("\r\n", " / ").Replace("\n", " / ");

    public string Render(IEnumerable<string> trailer)
    {
        var sb = new StringBuilder();
        var title = string.Join(" > ", Chain.Select(p =>
            p.GetType().Name + (string.IsNullOrEmpty(p.Title) ? "" : $" \"{p.Title}\"") + (p is FlyoutPage { IsPresented: true } ? " (menu)" : "")));
        bool modal = Chain.Count > 0 && Application.Current?.MainPage != Chain[0];
        sb.AppendLine("== " + (modal ? "modal " : "") + (Chain.Count == 0 ? "(no page)" : title));
        var toolbar = Header.Where(h => h.Element is ToolbarItem).Select(h => h.Line).ToList();
        if (toolbar.Count > 0) sb.AppendLine("toolbar: " + string.Join(" ", toolbar));
        var tabs = Header.Where(h => h.Element is Page).Select(h => h.Line).ToList();
        if (tabs.Count > 0) sb.AppendLine("tabs: " + string.Join(" | ", tabs));
        foreach (var item in Items) sb.Append(' ', 2 * item.Depth + 2).AppendLine(item.Line);
        lock (Renderer.Dialogs)
            foreach (var d in Renderer.Dialogs)
                sb.AppendLine(d switch
                {
                    AlertArguments a => $"alert: {a.Title}: {OneLine(a.Message)} " + string.Concat(new[] { a.Accept, a.Cancel }.Where(x => x != null).Select(x => $"[{x}]")),
                    ActionSheetArguments s => $"action sheet: {s.Title} " + string.Concat(ActionSheetButtons(s).Select(x => $"[{x}]")),
                    _ => d.ToString(),
                });
        foreach (var m in ShownMessages.Open) sb.AppendLine(m.ToString());
        foreach (var line in trailer) sb.AppendLine(line);
        return sb.ToString();
    }

    public static IEnumerable<string> ActionSheetButtons(ActionSheetArguments s) =>
        Enumerable.Prepend(s.Buttons ?? Enumerable.Empty<string>(), s.Destruction).Append(s.Cancel).Where(x => x != null);
}
