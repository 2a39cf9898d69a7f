// The device program's screen: the current page of the app as text, numbering what can be acted on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Pelrevio.Device
{
    /// <summary>One thing on the screen that can be acted on.</summary>
    public class Target
    {
        public int Number;
        public object Element;
        public string Text;
        public ListView List;
        public int Group = -1;
        public int Row;
        public AndroidPlatformServices.Dialog Dialog;
    }

    class Screen
    {
        readonly StringBuilder text = new StringBuilder();
        /// <summary>How many list rows fit on the screen.</summary>
        public const int RowsPerScreen = 10;

        readonly Dictionary<ListView, int> rowsShown;
        public readonly List<Target> Targets = new List<Target>();
        public readonly List<WebView> WebViews = new List<WebView>();
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Cell, object> appeared = new System.Runtime.CompilerServices.ConditionalWeakTable<Cell, object>();

        /// <summary>Whether rows came into view in this drawing, which the app may answer.</summary>
        public bool RowsAppeared { get; private set; }

        public Screen(Dictionary<ListView, int> rowsShown)
        {
            this.rowsShown = rowsShown;
        }

        public override string ToString() => text.ToString();

        int Add(object element, string label, Action<Target> fill = null)
        {
            var target = new Target { Number = Targets.Count + 1, Element = element, Text = label };
            fill?.Invoke(target);
            Targets.Add(target);
            return target.Number;
        }

        void Line(int indent, string line) => text.Append(' ', indent * 2).AppendLine(line);

        /// <summary>Text as a person sees it; icon glyphs of the icon fonts show as ◆.</summary>
        public static string Clean(string value)
        {
            if (value == null)
                return "";
            var sb = new StringBuilder();
            foreach (char c in value)
                sb.Append(c >= '\uE000' && c <= '\uF8FF' ? '◆' : c == '\n' ? ' ' : c);
            return sb.ToString().Trim();
        }

        static string Id(Element element) => string.IsNullOrEmpty(element.AutomationId) ? "" : " #" + element.AutomationId;

        public void Page(Page page, int indent)
        {
            switch (page)
            {
                case NavigationPage navigation:
                    if (navigation.Navigation.NavigationStack.Count > 1)
                        Line(indent, "(back goes to " + Quote(navigation.Navigation.NavigationStack[navigation.Navigation.NavigationStack.Count - 2].Title) + ")");
                    Page(navigation.CurrentPage, indent);
                    break;
                case TabbedPage tabs:
                    Line(indent, "tabs: " + string.Join("  ", tabs.Children.Select(child =>
                        $"[{Add(child, child.Title, t => t.Element = new TabChoice(tabs, child))}] {child.Title}{(child == tabs.CurrentPage ? " *" : "")}")));
                    Page(tabs.CurrentPage, indent);
                    break;
                case ContentPage content:
                    Line(indent, "== " + (string.IsNullOrEmpty(content.Title) ? content.GetType().Name : Clean(content.Title)) + " ==");
                    Toolbar(content, indent);
                    View(NavigationPage.GetTitleView(content), indent);
                    if (content.Content != null)
                        View(content.Content, indent);
                    break;
                default:
                    Line(indent, "== " + Clean(page.Title) + " ==");
                    Toolbar(page, indent);
                    break;
            }
        }

        void Toolbar(Page page, int indent)
        {
            if (page.ToolbarItems.Count == 0)
                return;
            Line(indent, "toolbar: " + string.Join("  ", page.ToolbarItems.Where(item => item.IsEnabled).Select(item =>
            {
                string label = !string.IsNullOrEmpty(item.Text) ? item.Text : (item.IconImageSource as FileImageSource)?.File ?? "icon";
                return $"[{Add(item, label)}] {Clean(label)}{Id(item)}";
            })));
        }

        static string Quote(string value) => "\"" + Clean(value) + "\"";

        static bool Tappable(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        /// <summary>Whether the view can be seen: visible, and not sized to nothing (its content is clipped away, as on Android).</summary>
        static bool Shown(View view) => view != null && view.IsVisible && view.HeightRequest != 0 && view.WidthRequest != 0;

        /// <summary>Writes a view and what it holds, one line a view.</summary>
        public void View(View view, int indent)
        {
            // A view is hidden here only when it is invisible or when its requested height or
            // width is exactly zero. Its laid-out size is never checked, so unlike Android, where
            // a view shrunk to nothing by its layout shows nothing, such a view is still written
            // out.
            if (!Shown(view))
                return;
            if (view is Layout && Tappable(view))
            {
                Line(indent, Inline(view));
                return;
            }
            switch (view)
            {
                case ListView list:
                    List(list, indent);
                    return;
                case WebView web:
                    WebViews.Add(web);
                    Line(indent, "web page: " + (Browser.PageText(web) ?? "(loading " + (web.Source as UrlWebViewSource)?.Url + ")"));
                    return;
                case ScrollView scroll:
                    View(scroll.Content, indent);
                    return;
                case ContentView contentView:
                    View(contentView.Content, indent);
                    return;
                case Layout<View> layout:
                    var drawn = new HashSet<View>();
                    foreach (var child in Ordered(layout))
                    {
                        var over = Over(layout, child);
                        if (over == null && !drawn.Contains(child))
                            View(child, indent);
                        else if (over != null && Overlay(over) && drawn.Add(over))
                        {
                            // A tap on what it lies over goes to it: one line, with the text beneath.
                            string under = string.Join("  ", Ordered(layout).Where(x => Over(layout, x) == over).Select(Inline).Where(x => x.Length > 0));
                            Line(indent, $"[{Add(over, under)}] {under}{Id(over)}");
                        }
                    }
                    return;
            }
            string line = Leaf(view);
            if (line != null)
                Line(indent, line);
        }

        /// <summary>A tappable layout that shows nothing itself, laid over other views.</summary>
        static bool Overlay(View view) => view is Layout && Tappable(view) && !((IElementController)view).LogicalChildren.OfType<View>().Any(Shown);

        /// <summary>
        /// In a grid, the topmost later child lying over all the view's cells that hides it (one with a
        /// background) or takes its taps (an overlay); null when none does.
        /// </summary>
        static View Over(Layout<View> layout, View view)
        {
            // Only children of a Grid are treated as covering one another. On a device, later
            // children of other layouts, such as an AbsoluteLayout, can also lie over earlier
            // ones, but here each of those is written out.
            if (!(layout is Grid))
                return null;
            bool Within(View cover) =>
                Grid.GetRow(view) >= Grid.GetRow(cover) && Grid.GetRow(view) + Grid.GetRowSpan(view) <= Grid.GetRow(cover) + Grid.GetRowSpan(cover) &&
                Grid.GetColumn(view) >= Grid.GetColumn(cover) && Grid.GetColumn(view) + Grid.GetColumnSpan(view) <= Grid.GetColumn(cover) + Grid.GetColumnSpan(cover);
            return layout.Children.Skip(layout.Children.IndexOf(view) + 1).LastOrDefault(x => Shown(x) && Within(x) && (Overlay(x) || x.BackgroundColor.A > 0));
        }

        static IEnumerable<View> Ordered(Layout<View> layout)
        {
            if (layout is Grid)
                return layout.Children.OrderBy(Grid.GetRow).ThenBy(Grid.GetColumn).ToList();
            return layout.Children.ToList();
        }

        /// <summary>The one line of a leaf view, numbered when it can be acted on; null when it shows nothing.</summary>
        string Leaf(View view)
        {
            switch (view)
            {
                case Button button:
                    return $"[{Add(button, button.Text)}] button {Quote(button.Text)}{Id(button)}{(button.IsEnabled ? "" : " (disabled)")}";
                case Entry entry:
                    return $"[{Add(entry, entry.Placeholder)}] entry {Quote(Shown(entry.Text, entry.IsPassword))}{Placeholder(entry.Placeholder)}{Id(entry)}";
                case Editor editor:
                    return $"[{Add(editor, editor.Placeholder)}] editor {Quote(editor.Text)}{Placeholder(editor.Placeholder)}{Id(editor)}";
                case SearchBar search:
                    return $"[{Add(search, search.Placeholder)}] search {Quote(search.Text)}{Placeholder(search.Placeholder)}{Id(search)}";
                case Picker picker:
                    return $"[{Add(picker, picker.Title)}] picker {Quote(picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "")}{Placeholder(picker.Title)}" +
                        $" options: {string.Join(" | ", picker.Items.Select(Clean))}{Id(picker)}";
                case Switch toggle:
                    return $"[{Add(toggle, null)}] switch {(toggle.IsToggled ? "on" : "off")}{Id(toggle)}";
                case CheckBox check:
                    return $"[{Add(check, null)}] checkbox {(check.IsChecked ? "checked" : "unchecked")}{Id(check)}";
                case ActivityIndicator busy:
                    return busy.IsRunning ? "(busy)" : null;
                case ProgressBar progress:
                    return $"progress {progress.Progress:P0}";
                case ImageButton imageButton:
                    return $"[{Add(imageButton, null)}] image button {ImageName(imageButton.Source)}{Id(imageButton)}";
                case Image image:
                    return Tappable(image) ? $"[{Add(image, null)}] image {ImageName(image.Source)}{Id(image)}" : $"image {ImageName(image.Source)}";
                case Label label:
                    string value = label.FormattedText?.ToString() ?? label.Text;
                    if (string.IsNullOrWhiteSpace(value))
                        return null;
                    return Tappable(label) ? $"[{Add(label, value)}] {Quote(value)}{Id(label)}" : Quote(value);
            }
            return null;
        }

        static string Shown(string value, bool password) => password && !string.IsNullOrEmpty(value) ? new string('•', value.Length) : value;

        static string Placeholder(string placeholder) => string.IsNullOrEmpty(placeholder) ? "" : $" ({Clean(placeholder)})";

        static string ImageName(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file:
                    return file.File;
                case UriImageSource uri:
                    return uri.Uri?.ToString();
                case StreamImageSource _:
                    return "(picture)";
            }
            return "";
        }

        /// <summary>A view's text on one line; what can be acted on inside it is numbered.</summary>
        string Inline(View view)
        {
            if (!Shown(view))
                return "";
            if (view is Layout && Tappable(view))
            {
                string inner = Content(view);
                return $"[{Add(view, inner)}] {inner}{Id(view)}";
            }
            return Content(view);
        }

        string Content(View view)
        {
            switch (view)
            {
                case ContentView contentView:
                    return Inline(contentView.Content);
                case ScrollView scroll:
                    return Inline(scroll.Content);
                case Layout<View> layout:
                    return string.Join("  ", Ordered(layout).Select(Inline).Where(x => x.Length > 0));
                case Label label when !Tappable(label):
                    return Clean(label.FormattedText?.ToString() ?? label.Text);
                case Image image when !Tappable(image):
                    return "";
            }
            return Leaf(view) ?? "";
        }

        void List(ListView list, int indent)
        {
            if (list.Header is View header)
                View(header, indent);
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            // A list with no saved count draws at most RowsPerScreen rows, a fixed ten, whatever
            // the row heights. A real Android list shows as many rows as fit on the display.
            int limit = rowsShown.TryGetValue(list, out int shown) ? shown : RowsPerScreen;
            var rows = new List<(Cell Cell, int Group, int Row)>();
            if (list.IsGroupingEnabled)
            {
                for (int g = 0; g < items.Count; g++)
                {
                    var group = items.GetGroup(g);
                    rows.Add((group.HeaderContent, g, -1));
                    for (int r = 0; r < group.Count; r++)
                        rows.Add((group[r], g, r));
                }
            }
            else
            {
                for (int r = 0; r < items.Count; r++)
                    rows.Add((items[r], -1, r));
            }
            string refresh = list.IsPullToRefreshEnabled ? $"  [{Add(list, "refresh", t => t.List = list)}] pull to refresh" : "";
            Line(indent, $"list, {rows.Count(x => x.Row >= 0)} rows{(list.IsRefreshing ? " (refreshing)" : "")}{refresh}{Id(list)}");
            foreach (var row in rows.Take(limit))
            {
                // As the list's adapter does, a row coming into view appears once.
                if (!appeared.TryGetValue(row.Cell, out _))
                {
                    appeared.Add(row.Cell, null);
                    RowsAppeared = true;
                    ((ICellController)row.Cell).SendAppearing();
                }
                if (row.Row < 0)
                {
                    Line(indent + 1, "-- " + Cell(row.Cell) + " --");
                    continue;
                }
                // The row is numbered before what can be acted on inside it.
                var target = Targets[Add(row.Cell, null, t => { t.List = list; t.Group = row.Group; t.Row = row.Row; }) - 1];
                target.Text = Cell(row.Cell);
                Line(indent + 1, $"[{target.Number}] {target.Text}");
            }
            if (rows.Count > limit)
                Line(indent + 1, $"[{Add(list, "scroll", t => t.List = list)}] ... {rows.Count - limit} more (scroll)");
        }

        string Cell(Cell cell)
        {
            switch (cell)
            {
                case ViewCell viewCell:
                    return Inline(viewCell.View);
                case TextCell textCell:
                    return Clean(textCell.Text + " " + textCell.Detail);
                case SwitchCell switchCell:
                    return Clean(switchCell.Text) + (switchCell.On ? " on" : " off");
            }
            return cell?.ToString() ?? "";
        }
    }

    /// <summary>A tab of a tabbed page.</summary>
    class TabChoice
    {
        public TabChoice(TabbedPage tabs, Page child)
        {
            Tabs = tabs;
            Child = child;
        }

        public TabbedPage Tabs { get; }

        public Page Child { get; }
    }
}
