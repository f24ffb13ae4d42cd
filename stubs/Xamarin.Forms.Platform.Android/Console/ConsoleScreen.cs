// Part of the Xamarin.Forms.Platform.Android stand-in: the platform's screen, here a console. It reads the live
// Xamarin.Forms page tree (pages, navigation, modals, popups, alerts, flyouts, tabs, lists and views) into numbered
// lines, drives what the Android platform drives (page Appearing/Disappearing, focus, renderers of the app), and
// carries out the user's typed actions on the elements as the native views would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views.InputMethods;
using Android.Widget;
using ConsoleDevice;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    internal sealed partial class ConsoleScreen : IDisposable
    {
        private const int MaxTextLength = 100;

        private readonly FormsAppCompatActivity _activity;
        private readonly Xamarin.Forms.Application _application;
        private readonly List<object> _alerts = new List<object>();
        private readonly Dictionary<PromptArguments, string> _promptTexts = new Dictionary<PromptArguments, string>();
        private readonly ConditionalWeakTable<VisualElement, object> _focusHooked = new ConditionalWeakTable<VisualElement, object>();
        private readonly ConditionalWeakTable<Element, IVisualElementRenderer> _renderers = new ConditionalWeakTable<Element, IVisualElementRenderer>();
        private readonly ConditionalWeakTable<Cell, object> _appearedCells = new ConditionalWeakTable<Cell, object>();
        private readonly Dictionary<ItemsView, Dictionary<object, View>> _itemViews = new Dictionary<ItemsView, Dictionary<object, View>>();
        private readonly Dictionary<ItemsView, int> _thresholdSentAt = new Dictionary<ItemsView, int>();
        private readonly Dictionary<Element, int> _rowLimits = new Dictionary<Element, int>();
        private readonly HashSet<Page> _busyPages = new HashSet<Page>();
        private readonly EditText _focusView;
        private List<Page> _shownPages = new List<Page>();
        private List<IVisualElementRenderer> _attached = new List<IVisualElementRenderer>();
        private List<IVisualElementRenderer> _attaching;
        private List<ScreenItem> _items = new List<ScreenItem>();
        private VisualElement _focused;
        private bool _changingFocus;
        private bool _busy;
        private ConsoleInput _input;

        public ConsoleScreen(FormsAppCompatActivity activity, Xamarin.Forms.Application application)
        {
            _activity = activity;
            _application = application;
            _focusView = new EditText(activity);
            ((global::Android.Views.ViewGroup)activity.Window.DecorView).AddView(_focusView);
            _focusView.FocusChange += OnNativeFocusChange;
            // Android attaches a pushed page's native view while the push runs (its renderer's OnAttachedToWindow
            // comes before the push returns), not at the next frame: so does this screen, so that work a page starts
            // once attached is not overtaken by navigation queued behind the push.
            _application.DescendantAdded += (sender, e) =>
            {
                if (_attaching == null && e.Element is Page page && (page.Parent is NavigationPage || page.Parent is ShellSection)
                    && EnsureRenderer(page) is IVisualElementRenderer renderer && renderer.View.Parent == null)
                {
                    AppCode(() => ((global::Android.Views.ViewGroup)_activity.Window.DecorView).AddView(renderer.View));
                    _attached.Add(renderer);
                }
            };
            // Android gives a new main page a new navigation model (the platform's SetPage): the modal pages shown
            // over the previous main page go with it.
            _application.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Xamarin.Forms.Application.MainPage) && _application.MainPage != null)
                {
                    var navigation = _application.MainPage.Navigation;
                    for (var i = navigation.ModalStack.Count; i > 0; i--) navigation.PopModalAsync(false);
                }
            };

            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => _alerts.Add(args));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => _alerts.Add(args));
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, args) =>
            {
                _promptTexts[args] = args.InitialValue ?? string.Empty;
                _alerts.Add(args);
            });
            MessagingCenter.Subscribe<Page, bool>(this, Page.BusySetSignalName, (page, busy) =>
            {
                if (busy) _busyPages.Add(page);
                else _busyPages.Remove(page);
            });
        }

        internal int RowsPerList { get; } = int.TryParse(System.Environment.GetEnvironmentVariable("TESSALINK_LIST_ROWS"), out var rows) && rows > 0 ? rows : 30;

        /// <summary>Starts reading the console's input and showing the screen (once the main looper runs).</summary>
        public void Start()
        {
            _input ??= new ConsoleInput(this, new Handler(Looper.MainLooper));
            _input.Start();
        }

        public void Dispose()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
            MessagingCenter.Unsubscribe<Page, bool>(this, Page.BusySetSignalName);
            foreach (var page in Enumerable.Reverse(_shownPages)) page.SendDisappearing();
            _shownPages.Clear();
            foreach (var renderer in _attached) Detach(renderer);
            _attached.Clear();
            _input?.Stop();
        }

        #region Rendering

        /// <summary>What the screen shows now, and whether the app shows it is busy. Runs on the main thread.</summary>
        public (string Text, bool Busy) Render()
        {
            var items = new List<ScreenItem>();
            _busy = false;
            _attaching = new List<IVisualElementRenderer>();
            var pages = new List<Page>();
            var header = new StringBuilder();

            var dialog = DeviceScreen.Dialogs.LastOrDefault();
            var root = _application.MainPage;
            Page leaf = null;
            if (root != null)
            {
                leaf = CollectPages(root, pages, items, header);
            }
            var popups = Popups();
            pages.AddRange(popups);

            // Walk the page first: this hooks focus and creates renderers before Appearing handlers run.
            var content = new List<ScreenItem>();
            if (popups.Count > 0)
            {
                var popup = popups[popups.Count - 1];
                content.Add(new ScreenItem($"── popup{Title(popup, " ")} (back closes it) ──", 0));
                WalkPage(popup, content, 1);
                content.Add(new ScreenItem("[outside the popup]", 0) { Tap = () => TouchOutside(popup) });
            }
            else if (leaf != null)
            {
                WalkPage(leaf, content, 0);
            }
            UpdateLifecycle(pages);
            UpdateRenderers();

            var overlay = new List<ScreenItem>();
            if (dialog != null)
            {
                AddSystemDialog(dialog, overlay);
            }
            else if (_alerts.Count > 0)
            {
                AddAlert(_alerts[_alerts.Count - 1], overlay);
            }
            if (DeviceInput.IsCameraOpen)
            {
                overlay.Add(new ScreenItem("── camera open: type  photo <image file>  to take a picture, or  back ──", 0) { Tap = () => DeviceInput.CloseCamera() });
            }

            if (overlay.Count > 0)
            {
                // A dialog covers the screen: only its own lines can be acted on.
                items = overlay;
            }
            else if (popups.Count > 0)
            {
                // A popup covers the page: only the popup can be acted on.
                items = content;
            }
            else
            {
                items.AddRange(content);
            }

            for (int i = 0; i < items.Count; i++) items[i].Number = i + 1;
            _items = items;

            var text = new StringBuilder();
            text.Append(header.Length > 0 ? header.ToString() : "══ (no page) ══").Append('\n');
            if (overlay.Count > 0 && leaf != null) text.Append("   (under the dialog: ").Append(Title(leaf, string.Empty).Trim()).Append(")\n");
            foreach (var item in items)
            {
                text.Append(item.Number.ToString(CultureInfo.InvariantCulture).PadLeft(3)).Append("  ")
                    .Append(new string(' ', item.Depth * 2)).Append(item.Text).Append('\n');
            }
            bool busy = _busy || _busyPages.Any(p => pages.Contains(p));
            if (busy) text.Append("   … busy\n");
            return (text.ToString(), busy);
        }

        /// <summary>Follows the page containers down to the page in view, adding header, tabs and toolbar lines.</summary>
        private Page CollectPages(Page root, List<Page> pages, List<ScreenItem> items, StringBuilder header)
        {
            var modal = root.Navigation.ModalStack.LastOrDefault();
            var page = modal ?? root;
            var toolbar = new List<ToolbarItem>();
            bool canGoBack = modal != null;

            while (true)
            {
                pages.Add(page);
                toolbar.AddRange(page.ToolbarItems);
                switch (page)
                {
                    case NavigationPage navigation:
                        canGoBack |= navigation.Navigation.NavigationStack.Count > 1;
                        if (navigation.CurrentPage == null) goto done;
                        page = navigation.CurrentPage;
                        continue;
                    case FlyoutPage flyout:
                        AddFlyoutToggle(items, flyout.Flyout?.Title, () => flyout.IsPresented = !flyout.IsPresented, flyout.IsPresented);
                        if (flyout.Flyout != null) pages.Add(flyout.Flyout);
                        if (flyout.IsPresented && flyout.Flyout != null)
                        {
                            var renderer = RendererFor(flyout) as AppCompat.FlyoutPageRenderer;
                            var width = renderer != null ? $" (drawer {renderer.DrawerWidthPixels} of {_activity.Resources.DisplayMetrics.WidthPixels} px)" : string.Empty;
                            items.Add(new ScreenItem($"── menu{width} ──", 0));
                            WalkPage(flyout.Flyout, items, 1);
                            items.Add(new ScreenItem("── end of menu ──", 0));
                        }
                        if (flyout.Detail == null) goto done;
                        page = flyout.Detail;
                        continue;
                    case Shell shell:
                        page = ShellPage(shell, items, ref canGoBack);
                        if (page == null) goto done;
                        continue;
                    case MultiPage<Page> tabs:
                        AddTabs(items, tabs.Children.Select(c => (c.Title, (Action)(() => tabs.CurrentPage = c), c == tabs.CurrentPage)));
                        if (tabs.CurrentPage == null) goto done;
                        page = tabs.CurrentPage;
                        continue;
                }
                break;
            }
            done:
            var leaf = pages[pages.Count - 1];
            header.Append("══ ").Append(Title(leaf, string.Empty).Trim() is var t && t.Length > 0 ? t : leaf.GetType().Name).Append(" ══");
            if (canGoBack) header.Append("  (back)");
            foreach (var tool in toolbar.Distinct().OrderBy(t => t.Order == ToolbarItemOrder.Secondary ? 1 : 0).ThenBy(t => t.Priority))
            {
                if (!tool.IsEnabled && string.IsNullOrEmpty(tool.Text)) continue;
                var label = !string.IsNullOrEmpty(tool.Text) ? tool.Text : FileName(tool.IconImageSource) ?? "(icon)";
                items.Add(new ScreenItem($"[toolbar] {label}{(tool.IsEnabled ? string.Empty : " (disabled)")}", 0)
                {
                    Tap = () => { if (tool.IsEnabled) ((IMenuItemController)tool).Activate(); }
                });
            }
            return leaf;
        }

        private Page ShellPage(Shell shell, List<ScreenItem> items, ref bool canGoBack)
        {
            var controller = (IShellController)shell;
            if (shell.FlyoutBehavior == FlyoutBehavior.Flyout || shell.FlyoutIsPresented)
            {
                AddFlyoutToggle(items, null, () => shell.FlyoutIsPresented = !shell.FlyoutIsPresented, shell.FlyoutIsPresented);
            }
            if (shell.FlyoutIsPresented)
            {
                items.Add(new ScreenItem("── menu ──", 0));
                if (controller.FlyoutHeader != null) WalkView(controller.FlyoutHeader, items, 1, false);
                foreach (var group in controller.GenerateFlyoutGrouping())
                {
                    foreach (var element in group)
                    {
                        var title = element is BaseShellItem b ? b.Title : (element as MenuItem)?.Text;
                        bool current = element == shell.CurrentItem || element == shell.CurrentItem?.CurrentItem;
                        items.Add(new ScreenItem($"{(current ? "▶ " : "  ")}{title}", 1)
                        {
                            Tap = () =>
                            {
                                controller.OnFlyoutItemSelected(element);
                                shell.FlyoutIsPresented = false;
                            }
                        });
                    }
                }
                if (controller.FlyoutFooter != null) WalkView(controller.FlyoutFooter, items, 1, false);
                items.Add(new ScreenItem("── end of menu ──", 0));
            }
            var section = shell.CurrentItem?.CurrentItem;
            if (section == null) return null;
            if (shell.CurrentItem.Items.Count(s => s.IsVisible) > 1)
            {
                AddTabs(items, shell.CurrentItem.Items.Where(s => s.IsVisible).Select(s => (s.Title, (Action)(() => shell.CurrentItem.CurrentItem = s), s == section)));
            }
            if (section.Items.Count(c => c.IsVisible) > 1)
            {
                AddTabs(items, section.Items.Where(c => c.IsVisible).Select(c => (c.Title, (Action)(() => section.CurrentItem = c), c == section.CurrentItem)));
            }
            var modal = section.Navigation.ModalStack.LastOrDefault();
            if (modal != null)
            {
                canGoBack = true;
                return modal;
            }
            if (section.Stack.Count > 1)
            {
                canGoBack = true;
                return section.Stack[section.Stack.Count - 1];
            }
            return section.CurrentItem == null ? null : ((IShellContentController)section.CurrentItem).GetOrCreateContent();
        }

        private static void AddFlyoutToggle(List<ScreenItem> items, string title, Action toggle, bool open)
        {
            items.Add(new ScreenItem(open ? "[≡] close menu" : $"[≡] menu{(string.IsNullOrEmpty(title) ? string.Empty : ": " + title)}", 0) { Tap = toggle });
        }

        private static void AddTabs(List<ScreenItem> items, IEnumerable<(string Title, Action Select, bool Current)> tabs)
        {
            foreach (var (title, select, current) in tabs)
            {
                items.Add(new ScreenItem($"[tab] {(current ? "*" + title + "*" : title)}", 0) { Tap = select });
            }
        }

        private void WalkPage(Page page, List<ScreenItem> items, int depth)
        {
            EnsureRenderer(page);
            switch (page)
            {
                case ContentPage contentPage:
                    if (contentPage.Content != null) WalkView(contentPage.Content, items, depth, false);
                    break;
                case TemplatedPage templated:
                    foreach (var child in ((IElementController)templated).LogicalChildren.OfType<View>()) WalkView(child, items, depth, false);
                    break;
            }
        }

        /// <summary>Adds the lines of a view and what it contains.</summary>
        private void WalkView(object content, List<ScreenItem> items, int depth, bool textsTaken)
        {
            if (content is string s)
            {
                if (!textsTaken && !string.IsNullOrWhiteSpace(s)) items.Add(new ScreenItem(Clip(s), depth));
                return;
            }
            if (!(content is View view) || !view.IsVisible) return;
            HookFocus(view);
            var renderer = EnsureRenderer(view);
            if (renderer is IConsoleRenderer consoleRenderer)
            {
                AddConsoleRows(consoleRenderer, items, depth);
                return;
            }
            if (view is IConsoleRenderer consoleView)
            {
                AddConsoleRows(consoleView, items, depth);
                return;
            }

            var tap = TapAction(view);
            if (tap != null && (view is Layout || view is ContentView || view is Frame || view is ScrollView || view is Image || view is BoxView))
            {
                // A tappable container shows as one line made of the texts inside it.
                var texts = Texts(view).ToList();
                var label = texts.Count > 0 ? string.Join(" · ", texts) : (view is Image image ? FileName(image.Source) ?? "image" : view.GetType().Name);
                items.Add(new ScreenItem($"▸ {Clip(label)}", depth) { Tap = tap });
                WalkChildren(view, items, depth + 1, true);
                return;
            }

            switch (view)
            {
                case Label labelView:
                    var labelText = LabelText(labelView);
                    if (tap != null) items.Add(new ScreenItem($"▸ {Clip(labelText)}", depth) { Tap = tap });
                    else if (!textsTaken && !string.IsNullOrWhiteSpace(labelText)) items.Add(new ScreenItem(Clip(labelText), depth));
                    return;
                case Button button:
                    items.Add(new ScreenItem($"[{Clip(button.Text ?? FileName(button.ImageSource) ?? "button")}]{Disabled(button)}", depth) { Tap = () => Click(button) });
                    return;
                case ImageButton imageButton:
                    items.Add(new ScreenItem($"[{FileName(imageButton.Source) ?? "image button"}]{Disabled(imageButton)}", depth) { Tap = () => Click(imageButton) });
                    return;
                case Entry entry:
                    AddInput(entry, "Entry", entry.Placeholder, entry.IsPassword, items, depth, () => Submit(entry));
                    return;
                case Editor editor:
                    AddInput(editor, "Editor", editor.Placeholder, false, items, depth, () => Submit(editor));
                    return;
                case SearchBar search:
                    AddInput(search, "Search", search.Placeholder, false, items, depth, () => Submit(search));
                    return;
                case Switch toggle:
                    items.Add(new ScreenItem($"Switch: {(toggle.IsToggled ? "on" : "off")}{Disabled(toggle)}", depth)
                    {
                        Toggle = () => { if (toggle.IsEnabled) toggle.IsToggled = !toggle.IsToggled; }
                    }.WithTapAsToggle());
                    return;
                case CheckBox check:
                    items.Add(new ScreenItem($"[{(check.IsChecked ? "x" : " ")}] checkbox{Disabled(check)}", depth)
                    {
                        Toggle = () => { if (check.IsEnabled) check.IsChecked = !check.IsChecked; }
                    }.WithTapAsToggle());
                    return;
                case RadioButton radio:
                    var radioText = radio.Content is View radioView ? string.Join(" ", Texts(radioView)) : radio.Content?.ToString();
                    items.Add(new ScreenItem($"({(radio.IsChecked ? "•" : " ")}) {Clip(radioText)}{Disabled(radio)}", depth)
                    {
                        Toggle = () => { if (radio.IsEnabled) radio.IsChecked = true; }
                    }.WithTapAsToggle());
                    return;
                case Picker picker:
                    AddPicker(picker, items, depth);
                    return;
                case DatePicker date:
                    items.Add(new ScreenItem($"Date: {date.Date.ToString(string.IsNullOrEmpty(date.Format) ? "d" : date.Format, CultureInfo.CurrentCulture)}{Disabled(date)}", depth)
                    {
                        Pick = value => WithFocus(date, () => date.Date = DateTime.Parse(value, CultureInfo.CurrentCulture).Date),
                    });
                    return;
                case TimePicker time:
                    items.Add(new ScreenItem($"Time: {DateTime.Today.Add(time.Time).ToString(string.IsNullOrEmpty(time.Format) ? "t" : time.Format, CultureInfo.CurrentCulture)}{Disabled(time)}", depth)
                    {
                        Pick = value => WithFocus(time, () => time.Time = TimeSpan.Parse(value, CultureInfo.InvariantCulture)),
                    });
                    return;
                case Stepper stepper:
                    items.Add(new ScreenItem($"Stepper: {stepper.Value} ({stepper.Minimum}–{stepper.Maximum})", depth)
                    {
                        Type = value => stepper.Value = double.Parse(value, CultureInfo.InvariantCulture)
                    });
                    return;
                case Slider slider:
                    items.Add(new ScreenItem($"Slider: {slider.Value} ({slider.Minimum}–{slider.Maximum})", depth)
                    {
                        Type = value => slider.Value = double.Parse(value, CultureInfo.InvariantCulture)
                    });
                    return;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning)
                    {
                        _busy = true;
                        items.Add(new ScreenItem("(working…)", depth));
                    }
                    return;
                case ProgressBar progress:
                    items.Add(new ScreenItem($"[progress {progress.Progress:P0}]", depth));
                    return;
                case WebView web:
                    var source = web.Source is UrlWebViewSource url ? url.Url : web.Source is HtmlWebViewSource html ? $"html, {html.Html?.Length ?? 0} characters" : null;
                    items.Add(new ScreenItem($"WebView: {source}", depth));
                    return;
                case ListView list:
                    AddListView(list, items, depth);
                    return;
                case ItemsView itemsView:
                    AddItemsView(itemsView, items, depth);
                    return;
                case TableView table:
                    AddTableView(table, items, depth);
                    return;
                case SwipeView swipe:
                    WalkView(swipe.Content, items, depth, textsTaken);
                    AddSwipeItems(swipe, items, depth);
                    return;
                case RefreshView refresh:
                    if (refresh.IsRefreshing) _busy = true;
                    items.Add(new ScreenItem(refresh.IsRefreshing ? "↻ refreshing…" : "↻ pull to refresh", depth)
                    {
                        Refresh = () => { if (refresh.IsEnabled && !refresh.IsRefreshing) refresh.IsRefreshing = true; }
                    }.WithTapAsRefresh());
                    WalkView(refresh.Content, items, depth, textsTaken);
                    return;
                case Image _:
                case BoxView _:
                case Shapes.Shape _:
                    return;
            }

            if (!(view is Layout) && !(view is ContentView) && !(view is ScrollView))
            {
                // A control this platform has no native view for: show its text, if it has one, and its children.
                var text = view.GetType().GetProperty("Text", BindingFlags.Public | BindingFlags.Instance)?.GetValue(view) as string;
                if (tap != null) items.Add(new ScreenItem($"▸ {Clip(text ?? view.GetType().Name)}", depth) { Tap = tap });
                else if (!textsTaken && !string.IsNullOrWhiteSpace(text)) items.Add(new ScreenItem(Clip(text), depth));
            }
            WalkChildren(view, items, depth, textsTaken);
        }

        private void WalkChildren(Element element, List<ScreenItem> items, int depth, bool textsTaken)
        {
            foreach (var child in ((IElementController)element).LogicalChildren.ToArray())
            {
                WalkView(child, items, depth, textsTaken);
            }
        }

        private static void AddConsoleRows(IConsoleRenderer renderer, List<ScreenItem> items, int depth)
        {
            var rows = renderer.ConsoleRows;
            for (int i = 0; i < rows.Count; i++)
            {
                int row = i;
                items.Add(new ScreenItem(rows[i], depth) { Tap = () => renderer.TapRow(row) });
            }
        }

        private void AddInput(InputView input, string kind, string placeholder, bool password, List<ScreenItem> items, int depth, Action submit)
        {
            var text = input.Text ?? string.Empty;
            var shown = password ? new string('•', text.Length) : Clip(text);
            var name = string.IsNullOrEmpty(placeholder) ? kind : $"{kind} \"{placeholder}\"";
            var readOnly = input.IsReadOnly ? " (read-only)" : string.Empty;
            items.Add(new ScreenItem($"{name}: {shown}{(input.IsFocused ? " ◂" : string.Empty)}{readOnly}{Disabled(input)}", depth)
            {
                Type = value =>
                {
                    if (!input.IsEnabled || input.IsReadOnly) throw new ScreenException($"{kind} does not take text.");
                    input.Focus();
                    // The typed value replaces the whole text, and MaxLength is not applied to it
                    // here, unlike Android's renderers, which cap the native text at MaxLength.
                    input.Text = value;
                },
                Submit = submit,
            });
        }

        private void AddPicker(Picker picker, List<ScreenItem> items, int depth)
        {
            var selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "(none)";
            var title = string.IsNullOrEmpty(picker.Title) ? "Picker" : $"Picker \"{picker.Title}\"";
            items.Add(new ScreenItem($"{title}: {Clip(selected)}{Disabled(picker)}", depth)
            {
                Options = () => picker.Items.ToList(),
                Pick = value =>
                {
                    if (!picker.IsEnabled) throw new ScreenException("The picker is disabled.");
                    int index = FindOption(picker.Items.ToList(), value);
                    WithFocus(picker, () => picker.SelectedIndex = index);
                },
            });
        }

        private void AddListView(ListView list, List<ScreenItem> items, int depth)
        {
            if (list.IsRefreshing) _busy = true;
            if (list.Header != null) WalkView(HeaderView(list.Header, list.HeaderTemplate, list), items, depth, false);
            var templated = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            int limit = RowLimit(list), shown = 0, total = 0;
            void AddCell(Cell cell, int group, int index)
            {
                total++;
                if (shown >= limit) return;
                shown++;
                AddCellRow(cell, items, depth, () =>
                {
                    if (group < 0) list.NotifyRowTapped(index, cell);
                    else list.NotifyRowTapped(group, index, cell);
                }, list.SelectedItem != null && Equals(cell.BindingContext, list.SelectedItem));
                if (!_appearedCells.TryGetValue(cell, out _))
                {
                    _appearedCells.Add(cell, null);
                    list.SendCellAppearing(cell);
                }
            }
            if (list.IsGroupingEnabled)
            {
                var groups = (IReadOnlyList<Cell>)templated;
                for (int g = 0; g < groups.Count; g++)
                {
                    var group = templated.GetGroup(g);
                    if (shown < limit && group.HeaderContent != null) items.Add(new ScreenItem($"— {Clip(CellText(group.HeaderContent))} —", depth));
                    var cells = (IReadOnlyList<Cell>)group;
                    for (int i = 0; i < cells.Count; i++) AddCell(cells[i], g, i);
                }
            }
            else
            {
                var cells = (IReadOnlyList<Cell>)templated;
                for (int i = 0; i < cells.Count; i++) AddCell(cells[i], -1, i);
            }
            AddListTail(list, items, depth, shown, total, list.IsPullToRefreshEnabled && list.IsEnabled ? () => list.BeginRefresh() : (Action)null);
            if (list.Footer != null) WalkView(HeaderView(list.Footer, list.FooterTemplate, list), items, depth, false);
        }

        private void AddCellRow(Cell cell, List<ScreenItem> items, int depth, Action tap, bool selected)
        {
            var mark = selected ? "▶ " : "• ";
            switch (cell)
            {
                case ViewCell viewCell when viewCell.View != null:
                    HookFocus(viewCell.View);
                    items.Add(new ScreenItem(mark + Clip(string.Join(" · ", Texts(viewCell.View))), depth) { Tap = tap });
                    WalkView(viewCell.View, items, depth + 1, true);
                    break;
                case SwitchCell switchCell:
                    items.Add(new ScreenItem($"{mark}{switchCell.Text}: {(switchCell.On ? "on" : "off")}", depth) { Tap = tap, Toggle = () => switchCell.On = !switchCell.On });
                    break;
                case EntryCell entryCell:
                    items.Add(new ScreenItem($"{mark}{entryCell.Label}: {entryCell.Text}", depth)
                    {
                        Tap = tap,
                        Type = value => entryCell.Text = value,
                        Submit = () => entryCell.SendCompleted(),
                    });
                    break;
                default:
                    items.Add(new ScreenItem(mark + Clip(CellText(cell)), depth) { Tap = tap });
                    break;
            }
        }

        private void AddItemsView(ItemsView view, List<ScreenItem> items, int depth)
        {
            if (view is StructuredItemsView structured && structured.Header != null)
            {
                WalkView(HeaderView(structured.Header, structured.HeaderTemplate, view), items, depth, false);
            }
            var source = view.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            bool grouped = view is GroupableItemsView groupable && groupable.IsGrouped;
            var rows = new List<(object Item, object Group)>();
            if (grouped)
            {
                foreach (var group in source)
                {
                    rows.Add((null, group));
                    if (group is IEnumerable members) rows.AddRange(members.Cast<object>().Select(m => (m, group)));
                }
            }
            else
            {
                rows.AddRange(source.Select(item => (item, (object)null)));
            }

            if (!_itemViews.TryGetValue(view, out var views)) _itemViews[view] = views = new Dictionary<object, View>(ReferenceEqualityComparer.Instance);
            var live = new HashSet<object>(ReferenceEqualityComparer.Instance);
            int limit = RowLimit(view), shown = 0, total = rows.Count(r => r.Item != null);

            if (total == 0 && (view.EmptyView != null || view.EmptyViewTemplate != null))
            {
                WalkView(HeaderView(view.EmptyView, view.EmptyViewTemplate, view), items, depth, false);
            }
            var selectable = view as SelectableItemsView;
            foreach (var (item, group) in rows)
            {
                if (shown >= limit) break;
                if (item == null)
                {
                    var groupTemplate = (view as GroupableItemsView)?.GroupHeaderTemplate;
                    var header = groupTemplate != null ? ItemView(view, views, live, group, groupTemplate) : null;
                    items.Add(new ScreenItem($"— {Clip(header != null ? string.Join(" · ", Texts(header)) : group?.ToString())} —", depth));
                    continue;
                }
                shown++;
                var template = view.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, view) : view.ItemTemplate;
                var itemView = template != null ? ItemView(view, views, live, item, template) : null;
                bool selected = selectable != null && (Equals(selectable.SelectedItem, item) || (selectable.SelectedItems?.Contains(item) ?? false));
                string text = itemView != null ? string.Join(" · ", Texts(itemView)) : item.ToString();
                Action select = selectable != null && selectable.SelectionMode != SelectionMode.None ? () => Select(selectable, item) : (Action)null;
                var tap = select ?? (itemView != null ? TapAction(itemView) : null);
                items.Add(new ScreenItem((selected ? "▶ " : "• ") + Clip(text), depth) { Tap = tap });
                if (itemView != null)
                {
                    HookFocus(itemView);
                    WalkView(itemView, items, depth + 1, true);
                }
            }
            foreach (var stale in views.Keys.Where(k => !live.Contains(k)).ToList())
            {
                view.RemoveLogicalChild(views[stale]);
                views.Remove(stale);
            }
            // RemainingItemsThreshold's count is used here only to tell whether it is negative.
            // The event goes out only once every row is shown, whereas Android raises it while
            // scrolling, when the last visible item comes within that many items of the end.
            if (shown >= total && view.RemainingItemsThreshold >= 0 && total > 0)
            {
                // The end of the list is in view: ask for more once per item count.
                if (!_thresholdSentAt.TryGetValue(view, out var sentAt) || sentAt != total)
                {
                    _thresholdSentAt[view] = total;
                    view.SendRemainingItemsThresholdReached();
                }
            }
            AddListTail(view, items, depth, shown, total, null);
            if (view is StructuredItemsView footerView && footerView.Footer != null)
            {
                WalkView(HeaderView(footerView.Footer, footerView.FooterTemplate, view), items, depth, false);
            }
        }

        private View ItemView(ItemsView owner, Dictionary<object, View> views, HashSet<object> live, object item, DataTemplate template)
        {
            live.Add(item);
            if (views.TryGetValue(item, out var existing)) return existing;
            var created = template.CreateContent() as View;
            if (created == null) return null;
            created.BindingContext = item;
            owner.AddLogicalChild(created);
            views[item] = created;
            return created;
        }

        private static void Select(SelectableItemsView view, object item)
        {
            if (view.SelectionMode == SelectionMode.Single)
            {
                view.SelectedItem = item;
                return;
            }
            var selected = view.SelectedItems?.ToList() ?? new List<object>();
            if (!selected.Remove(item)) selected.Add(item);
            view.UpdateSelectedItems(selected);
        }

        private void AddListTail(Element list, List<ScreenItem> items, int depth, int shown, int total, Action refresh)
        {
            if (total > shown)
            {
                items.Add(new ScreenItem($"… {total - shown} more rows (more N)", depth)
                {
                    More = () => _rowLimits[list] = RowLimit(list) + RowsPerList
                });
            }
            if (refresh != null)
            {
                items.Add(new ScreenItem("↻ pull to refresh", depth) { Refresh = refresh }.WithTapAsRefresh());
            }
        }

        private int RowLimit(Element list) => _rowLimits.TryGetValue(list, out var limit) ? limit : RowsPerList;

        private void AddTableView(TableView table, List<ScreenItem> items, int depth)
        {
            foreach (var section in table.Root)
            {
                if (!string.IsNullOrEmpty(section.Title)) items.Add(new ScreenItem($"— {section.Title} —", depth));
                foreach (var cell in section)
                {
                    var tapped = cell;
                    AddCellRow(cell, items, depth, () => typeof(Cell).GetMethod("OnTapped", BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(tapped, null), false);
                }
            }
        }

        private static void AddSwipeItems(SwipeView swipe, List<ScreenItem> items, int depth)
        {
            foreach (var collection in new[] { swipe.LeftItems, swipe.RightItems, swipe.TopItems, swipe.BottomItems })
            {
                if (collection == null) continue;
                foreach (var swipeItem in collection)
                {
                    switch (swipeItem)
                    {
                        case SwipeItem menuItem when menuItem.IsVisible:
                            items.Add(new ScreenItem($"↔ {menuItem.Text}", depth + 1) { Tap = () => { if (menuItem.IsEnabled) menuItem.OnInvoked(); } });
                            break;
                        case SwipeItemView itemView when itemView.IsVisible:
                            items.Add(new ScreenItem($"↔ {Clip(string.Join(" · ", Texts(itemView)))}", depth + 1) { Tap = () => itemView.OnInvoked() });
                            break;
                    }
                }
            }
        }

        private static object HeaderView(object header, DataTemplate template, Element owner)
        {
            if (template != null)
            {
                var view = template.CreateContent() as View;
                if (view != null)
                {
                    view.BindingContext = header ?? owner.BindingContext;
                    return view;
                }
            }
            return header is View || header is string ? header : header?.ToString();
        }

        #endregion

        #region Dialogs and popups

        private void AddSystemDialog(SystemDialog dialog, List<ScreenItem> items)
        {
            items.Add(new ScreenItem($"── {dialog.Title} ──", 0));
            if (!string.IsNullOrEmpty(dialog.Message)) items.Add(new ScreenItem(dialog.Message, 1));
            for (int i = 0; i < dialog.Buttons.Count; i++)
            {
                int button = i;
                items.Add(new ScreenItem($"[{dialog.Buttons[i]}]", 1) { Tap = () => dialog.Answer(button) });
            }
        }

        private void AddAlert(object alert, List<ScreenItem> items)
        {
            switch (alert)
            {
                case AlertArguments args:
                    items.Add(new ScreenItem($"── alert: {args.Title} ──", 0));
                    if (!string.IsNullOrEmpty(args.Message)) items.Add(new ScreenItem(args.Message, 1));
                    if (args.Accept != null) items.Add(new ScreenItem($"[{args.Accept}]", 1) { Tap = () => CloseAlert(args, () => args.SetResult(true)) });
                    if (args.Cancel != null) items.Add(new ScreenItem($"[{args.Cancel}]", 1) { Tap = () => CloseAlert(args, () => args.SetResult(false)) });
                    break;
                case ActionSheetArguments sheet:
                    items.Add(new ScreenItem($"── choose: {sheet.Title} ──", 0));
                    if (sheet.Destruction != null) items.Add(new ScreenItem($"[{sheet.Destruction}]", 1) { Tap = () => CloseAlert(sheet, () => sheet.SetResult(sheet.Destruction)) });
                    foreach (var button in sheet.Buttons ?? Enumerable.Empty<string>())
                    {
                        items.Add(new ScreenItem($"[{button}]", 1) { Tap = () => CloseAlert(sheet, () => sheet.SetResult(button)) });
                    }
                    if (sheet.Cancel != null) items.Add(new ScreenItem($"[{sheet.Cancel}]", 1) { Tap = () => CloseAlert(sheet, () => sheet.SetResult(sheet.Cancel)) });
                    break;
                case PromptArguments prompt:
                    items.Add(new ScreenItem($"── {prompt.Title} ──", 0));
                    if (!string.IsNullOrEmpty(prompt.Message)) items.Add(new ScreenItem(prompt.Message, 1));
                    items.Add(new ScreenItem($"Entry \"{prompt.Placeholder}\": {_promptTexts[prompt]}", 1)
                    {
                        Type = value => _promptTexts[prompt] = prompt.MaxLength > 0 && value.Length > prompt.MaxLength ? value.Substring(0, prompt.MaxLength) : value,
                    });
                    items.Add(new ScreenItem($"[{prompt.Accept}]", 1)
                    {
                        Tap = () =>
                        {
                            var answer = _promptTexts[prompt];
                            CloseAlert(prompt, () => prompt.SetResult(answer));
                        }
                    });
                    items.Add(new ScreenItem($"[{prompt.Cancel}]", 1) { Tap = () => CloseAlert(prompt, () => prompt.SetResult(null)) });
                    break;
            }
        }

        private void CloseAlert(object alert, Action answer)
        {
            _alerts.Remove(alert);
            if (alert is PromptArguments prompt) _promptTexts.Remove(prompt);
            answer();
        }

        /// <summary>The open Rg.Plugins.Popup pages, bottom first (read from its PopupNavigation, when the app has it).</summary>
        private static List<Page> Popups()
        {
            var navigation = PopupNavigationInstance();
            var stack = navigation?.GetType().GetProperty("PopupStack")?.GetValue(navigation) as IEnumerable;
            return stack?.OfType<Page>().ToList() ?? new List<Page>();
        }

        private static object PopupNavigationInstance()
        {
            var type = Type.GetType("Rg.Plugins.Popup.Services.PopupNavigation, Rg.Plugins.Popup", false);
            return type?.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
        }

        /// <summary>A touch on the screen outside the popup's content goes to the popup's native view.</summary>
        private void TouchOutside(Page popup)
        {
            var renderer = RendererFor(popup);
            if (renderer == null) throw new ScreenException("Nothing happens.");
            long now = SystemClock.UptimeMillis();
            renderer.View.DispatchTouchEvent(global::Android.Views.MotionEvent.Obtain(now, now, global::Android.Views.MotionEventActions.Down, 0, 0, 0));
            renderer.View.DispatchTouchEvent(global::Android.Views.MotionEvent.Obtain(now, now, global::Android.Views.MotionEventActions.Up, 0, 0, 0));
        }

        private static void PopPopup()
        {
            var navigation = PopupNavigationInstance();
            var pop = navigation?.GetType().GetMethods().FirstOrDefault(m => m.Name == "PopAsync" && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == typeof(bool));
            pop?.Invoke(navigation, new object[] { true });
        }

        #endregion

        #region Lifecycle, renderers and focus

        /// <summary>Sends Disappearing to pages no longer in view and Appearing to pages newly in view.</summary>
        private void UpdateLifecycle(List<Page> pages)
        {
            var gone = _shownPages.Where(p => !pages.Contains(p)).Reverse().ToList();
            var added = pages.Where(p => !_shownPages.Contains(p)).ToList();
            _shownPages = pages;
            foreach (var page in gone)
            {
                if (_focused != null && IsInside(_focused, page)) SetFocus(null);
                // A container whose current page is still in view (a Shell under its own modal) is not sent
                // Disappearing: it passes it on to that page, which this render would then raise Appearing on
                // again. Android raises them once, when the modal is pushed.
                if (page is IPageContainer<Page> container && pages.Contains(container.CurrentPage)) continue;
                AppCode(page.SendDisappearing);
            }
            foreach (var page in pages)
            {
                EnsureRenderer(page);
            }
            foreach (var page in added) AppCode(page.SendAppearing);
        }

        /// <summary>
        /// Runs the app's handlers; an exception they throw goes to the main looper as an uncaught exception of
        /// the main thread (the app's UnhandledExceptionRaiser handlers decide), while the screen is still drawn.
        /// </summary>
        private static void AppCode(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                var error = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e);
                new Handler(Looper.MainLooper).Post(() => error.Throw());
            }
        }

        private static bool IsInside(Element element, Element ancestor)
        {
            for (var e = element; e != null; e = e.Parent)
            {
                if (e == ancestor) return true;
            }
            return false;
        }

        private IVisualElementRenderer RendererFor(VisualElement element) => _renderers.TryGetValue(element, out var renderer) ? renderer : null;

        /// <summary>Creates (once) the renderer the app exported for the element and keeps it attached while shown.</summary>
        private IVisualElementRenderer EnsureRenderer(VisualElement element)
        {
            HookFocus(element);
            if (!_renderers.TryGetValue(element, out var renderer))
            {
                var handlerType = Registrar.Registered.GetHandlerType(element.GetType());
                if (handlerType != null && typeof(IVisualElementRenderer).IsAssignableFrom(handlerType) && !handlerType.IsAbstract)
                {
                    var withContext = handlerType.GetConstructor(new[] { typeof(Context) });
                    IVisualElementRenderer created = null;
                    AppCode(() =>
                    {
                        created = (IVisualElementRenderer)(withContext != null ? withContext.Invoke(new object[] { _activity }) : Activator.CreateInstance(handlerType));
                        created.SetElement(element);
                    });
                    renderer = created;
                }
                _renderers.Add(element, renderer);
                // Android builds the native views of a page's content with the page's own, so the content follows
                // focus requests (a field focused when the page is attached) from then on.
                if (element is Page) HookContent(element);
            }
            if (renderer != null && _attaching != null && !_attaching.Contains(renderer)) _attaching.Add(renderer);
            return renderer;
        }

        private void UpdateRenderers()
        {
            var decor = (global::Android.Views.ViewGroup)_activity.Window.DecorView;
            foreach (var renderer in _attached.Where(r => !_attaching.Contains(r))) Detach(renderer);
            foreach (var renderer in _attaching.Where(r => !_attached.Contains(r)))
            {
                if (renderer.View.Parent == null) AppCode(() => decor.AddView(renderer.View));
            }
            _attached = _attaching;
            _attaching = null;
        }

        private static void Detach(IVisualElementRenderer renderer)
        {
            renderer.View.Parent?.RemoveView(renderer.View);
        }

        private void HookContent(Element element)
        {
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                if (child is VisualElement visual) HookFocus(visual);
                HookContent(child);
            }
        }

        /// <summary>
        /// Marks the element as shown by the platform (as creating its native view does: queued alerts of a page
        /// go out from then on) and follows its focus requests.
        /// </summary>
        private void HookFocus(VisualElement element)
        {
            if (!element.IsPlatformEnabled) element.IsPlatformEnabled = true;
            if (_focusHooked.TryGetValue(element, out _)) return;
            _focusHooked.Add(element, null);
            element.FocusChangeRequested += OnFocusChangeRequested;
        }

        private void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs e)
        {
            var element = (VisualElement)sender;
            if (e.Focus)
            {
                e.Result = element.IsEnabled && element.IsVisible;
                if (e.Result) SetFocus(element);
            }
            else
            {
                if (_focused == element) SetFocus(null);
                e.Result = true;
            }
        }

        /// <summary>Moves the focus, as the native views do: the old view loses it, the new one gains it and the keyboard shows for text.</summary>
        private void SetFocus(VisualElement element)
        {
            if (_focused == element || _changingFocus) return;
            _changingFocus = true;
            try
            {
                var old = _focused;
                _focused = element;
                if (old != null) ((IElementController)old).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
                if (element != null)
                {
                    ((IElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
                    _focusView.RequestFocus();
                    if (element is InputView)
                    {
                        (_activity.GetSystemService(Context.InputMethodService) as InputMethodManager)?.ShowSoftInput(_focusView, ShowFlags.Implicit);
                    }
                }
                else
                {
                    _focusView.ClearFocus();
                }
            }
            finally
            {
                _changingFocus = false;
            }
        }

        /// <summary>Android took the focus away (e.g. the window's decor view was cleared): the element loses it too.</summary>
        private void OnNativeFocusChange(object sender, global::Android.Views.View.FocusChangeEventArgs e)
        {
            if (!e.HasFocus && !_changingFocus && _focused != null) SetFocus(null);
        }

        private void WithFocus(VisualElement element, Action change)
        {
            element.Focus();
            change();
            element.Unfocus();
        }

        #endregion

        #region Texts

        private static string Title(Page page, string prefix) => string.IsNullOrEmpty(page.Title) ? string.Empty : prefix + page.Title;

        private static string Disabled(VisualElement element) => element.IsEnabled ? string.Empty : " (disabled)";

        private static string Clip(string text)
        {
            text = (text ?? string.Empty).Replace("\r", string.Empty).Replace('\n', '⏎').Trim();
            return text.Length > MaxTextLength ? text.Substring(0, MaxTextLength - 1) + "…" : text;
        }

        private static string LabelText(Label label)
        {
            if (label.FormattedText != null) return string.Concat(label.FormattedText.Spans.Select(s => s.Text));
            return label.Text;
        }

        private static string CellText(Cell cell)
        {
            switch (cell)
            {
                case TextCell text:
                    return string.IsNullOrEmpty(text.Detail) ? text.Text : $"{text.Text} — {text.Detail}";
                case ViewCell viewCell when viewCell.View != null:
                    return string.Join(" · ", Texts(viewCell.View));
                default:
                    return cell.BindingContext?.ToString() ?? cell.GetType().Name;
            }
        }

        /// <summary>The visible texts inside a view, in order.</summary>
        private static IEnumerable<string> Texts(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible) yield break;
            string own = element switch
            {
                Label label => LabelText(label),
                Button button => button.Text,
                Entry entry => entry.IsPassword ? null : entry.Text,
                InputView input => input.Text,
                _ => null,
            };
            if (!string.IsNullOrWhiteSpace(own)) yield return own.Trim();
            if (element is ListView || element is ItemsView) yield break;
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                foreach (var text in Texts(child)) yield return text;
            }
        }

        private static string FileName(ImageSource source) => source switch
        {
            FileImageSource file => file.File,
            UriImageSource uri => uri.Uri?.ToString(),
            FontImageSource font => font.Glyph,
            _ => null,
        };

        #endregion
    }

    internal static class ScreenItemExtensions
    {
        public static ScreenItem WithTapAsToggle(this ScreenItem item)
        {
            item.Tap = item.Toggle;
            return item;
        }

        public static ScreenItem WithTapAsRefresh(this ScreenItem item)
        {
            item.Tap = item.Refresh;
            return item;
        }
    }

    internal sealed class ScreenException : Exception
    {
        public ScreenException(string message) : base(message)
        {
        }
    }
}
