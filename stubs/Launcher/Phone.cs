// Stand-in for the phone: starts the head's MainLauncher activity on a main loop, shows the current
// page as text and takes touches. The console Program and the tests drive the app through it.
// A control is named by its text (button, list item, radio option, toolbar item, link; an image
// button by its image file), by its placeholder, title, AutomationId or the text of the label
// before it (entry, editor, picker, switch), or as #N, its number in the last Screen().
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Android.App;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Launcher;

/// <summary>Something the phone showed. Kind: page, alert, toast, device (browser, other app) or error.</summary>
public record ShownItem(string Kind, string Text)
{
    public override string ToString() => $"[{Kind}] {Text}";
}

public sealed class Phone : IDisposable
{
    // One line of the screen; Tap or Select is set where the control takes that touch.
    record Control(Element Element, string Line, string Text, string Label, Action Tap = null, Action Select = null);

    readonly List<ShownItem> _shown = new();
    readonly List<AlertArguments> _alerts = new();
    readonly ConditionalWeakTable<Element, Dictionary<object, View>> _itemViews = new();
    List<Control> _lastScreen = new();
    MainLoop _loop;
    Page _lastPage;

    public FormsAppCompatActivity Activity { get; private set; }

    /// <summary>How long WaitIdle and WaitUntil wait for the app.</summary>
    public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(30);

    /// <summary>Raised, on any thread, for each thing shown.</summary>
    public event Action<ShownItem> ShownAdded;

    public IReadOnlyList<ShownItem> Shown { get { lock (_shown) return _shown.ToArray(); } }

    /// <summary>The open alert the next Answer closes, or null.</summary>
    public AlertArguments OpenAlert => Invoke(() => _alerts.FirstOrDefault());

    public Page CurrentPage => Invoke(PageShown);

    /// <summary>Starts the main loop and the head's MainLauncher activity, as the phone does for the app icon.</summary>
    public void Start()
    {
        // A phone has its app data folder before the app starts (LocalApplicationData is "" while it is missing).
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
        _loop = new MainLoop();
        _loop.AfterWork += AfterWork;
        Xamarin.CommunityToolkit.Core.ToastScreen.ToastShown += OnToast;
        Xamarin.Essentials.DeviceScreen.Shown += OnDevice;
        Invoke(() =>
        {
            var activityType = Assembly.Load("selrorex.Droid").GetTypes()
                .Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Activity = (FormsAppCompatActivity)Activator.CreateInstance(activityType);
            Activity.AlertShown += OnAlert;
            typeof(Activity).GetMethod("OnCreate", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(Activity, BindingFlags.DoNotWrapExceptions, null, new object[] { null }, null);
        });
        WaitIdle();
    }

    /// <summary>The title and the visible controls of the current page, numbered, and any open alert.</summary>
    public string Screen() => Invoke(() =>
    {
        _lastScreen = Controls();
        var lines = new List<string> { $"== {Describe(PageShown())} ==" };
        lines.AddRange(_lastScreen.Select((c, i) => $"#{i + 1} {c.Line}"));
        lines.AddRange(_alerts.Select(a => "[alert] " + Describe(a)));
        return string.Join(Environment.NewLine, lines);
    });

    /// <summary>Taps a button, toolbar item, link or radio option.</summary>
    public void Tap(string target) => Touch(() =>
    {
        var control = Find(target, c => c.Tap != null);
        if (control.Element is VisualElement { IsEnabled: false } || control.Element is MenuItem { IsEnabled: false })
            throw new InvalidOperationException($"'{target}' is disabled.");
        control.Tap();
    });

    /// <summary>Types the text into an entry or editor and presses Done.</summary>
    public void Type(string field, string text) => Touch(() =>
    {
        var input = (InputView)Find(field, c => c.Element is InputView).Element;
        input.Text = text;
        if (input is Entry entry) entry.SendCompleted();
        if (input is Editor editor) editor.SendCompleted();
    });

    /// <summary>Chooses an item (as displayed) in a picker.</summary>
    public void Pick(string picker, string item) => Touch(() =>
    {
        var control = (Picker)Find(picker, c => c.Element is Picker).Element;
        int index = control.Items.ToList().FindIndex(i => Same(i, item));
        control.SelectedIndex = index >= 0 ? index : throw new InvalidOperationException($"'{picker}' has no item '{item}'.");
    });

    /// <summary>Selects a list item by its displayed text (the whole text or one of its parts).</summary>
    public void Select(string item) => Touch(() => Find(item, c => c.Select != null).Select());

    /// <summary>Flips a switch or check box.</summary>
    public void Toggle(string target) => Touch(() =>
    {
        switch (Find(target, c => c.Element is Switch or CheckBox).Element)
        {
            case Switch s: s.IsToggled = !s.IsToggled; break;
            case CheckBox c: c.IsChecked = !c.IsChecked; break;
        }
    });

    /// <summary>Closes the oldest open alert: accept presses its accept button (or its only button).</summary>
    public void Answer(bool accept)
    {
        Invoke(() =>
        {
            var alert = _alerts.FirstOrDefault() ?? throw new InvalidOperationException("No alert is open.");
            lock (_alerts)
                _alerts.RemoveAt(0);
            alert.SetResult(accept && alert.Accept != null);
        });
        WaitIdle();
    }

    /// <summary>The back button: Shell goes up one page.</summary>
    public void Back() => Touch(() =>
    {
        async void GoBack() => await Shell.Current.GoToAsync("..");
        GoBack();
    });

    public void WaitIdle() => WaitUntil(null);

    /// <summary>
    /// Waits until the main loop has no work, no async void command is unfinished (an open alert
    /// counts as waiting for the user) and the condition, run on the main loop, holds.
    /// </summary>
    public void WaitUntil(Func<bool> condition, TimeSpan? timeout = null)
    {
        var end = DateTime.UtcNow + (timeout ?? Timeout);
        while (true)
        {
            bool resting = _loop.IsIdle || (_loop.IsQueueEmpty && AlertCount() > 0);
            if (resting && (condition == null || Invoke(condition)))
                return;
            if (DateTime.UtcNow > end)
                throw new TimeoutException("The app did not come to rest." + Environment.NewLine + Screen());
            Thread.Sleep(10);
        }
    }

    /// <summary>Runs the function on the main loop, where the app's pages may be read and changed.</summary>
    public T Invoke<T>(Func<T> function)
    {
        T result = default;
        Invoke(() => { result = function(); });
        return result;
    }

    public void Invoke(Action action) => _loop.Send(_ => action(), null);

    public void Dispose()
    {
        Xamarin.CommunityToolkit.Core.ToastScreen.ToastShown -= OnToast;
        Xamarin.Essentials.DeviceScreen.Shown -= OnDevice;
        if (Activity != null)
            MessagingCenter.Unsubscribe<Page, AlertArguments>(Activity, Page.AlertSignalName);
        _loop?.Stop();
    }

    void Touch(Action touch)
    {
        Invoke(() =>
        {
            if (_alerts.Count > 0)
                throw new InvalidOperationException("An alert is open: " + Describe(_alerts[0]));
            touch();
        });
        WaitIdle();
    }

    Control Find(string target, Func<Control, bool> kind)
    {
        if (target.StartsWith('#') && int.TryParse(target[1..], out int number))
        {
            var numbered = number >= 1 && number <= _lastScreen.Count ? _lastScreen[number - 1] : null;
            return numbered != null && kind(numbered) ? numbered : throw new InvalidOperationException($"{target} on the last screen does not take this touch.");
        }
        return Controls().FirstOrDefault(c => kind(c) && (Same(c.Text, target) || Same(c.Label, target) || Same(c.Element.AutomationId, target)
                                                          || c.Text?.Split(" | ").Any(part => Same(part, target)) == true))
            ?? throw new InvalidOperationException($"Nothing on the screen is '{target}' for this touch.");
    }

    static bool Same(string a, string b) => a != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

    List<Control> Controls()
    {
        var controls = new List<Control>();
        var page = PageShown();
        if (page == null)
            return controls;
        foreach (var item in page.ToolbarItems)
            controls.Add(new Control(item, $"[toolbar] {item.Text ?? "(icon)"}", item.Text, null, ((IMenuItemController)item).Activate));
        string label = null;
        Walk(page, 0, controls, ref label, false);
        return controls;
    }

    void Walk(Element element, int depth, List<Control> controls, ref string label, bool inItem)
    {
        if (element is VisualElement { IsVisible: false })
            return;
        string indent = new(' ', depth * 2);
        string lastLabel = label;
        void Add(string line, string text, Action tap = null) =>
            controls.Add(new Control(element, indent + line + (element is VisualElement { IsEnabled: false } ? " (disabled)" : ""), text, lastLabel, tap));
        switch (element)
        {
            case Label l:
                var text = TextOf(l);
                label = text;
                if (l.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                    Add($"[link] {text}", text, () => TapRecognizers(l.GestureRecognizers, l));
                else if (!inItem && !string.IsNullOrWhiteSpace(text))
                    Add(text, text);
                foreach (var span in l.FormattedText?.Spans.Where(s => s.GestureRecognizers.Count > 0) ?? Enumerable.Empty<Span>())
                    controls.Add(new Control(span, $"{indent}[link] {span.Text}", span.Text, null, () => TapRecognizers(span.GestureRecognizers, l)));
                return;
            case Button b:
                Add($"[button] {b.Text}", b.Text, ((IButtonController)b).SendClicked);
                return;
            case ImageButton ib:
                string image = (ib.Source as FileImageSource)?.File;
                Add($"[image button] {(string.IsNullOrWhiteSpace(image) ? "(image)" : image)}", image, ((IButtonController)ib).SendClicked);
                return;
            case InputView input:
                string shown = input is Entry { IsPassword: true } ? new string('*', input.Text?.Length ?? 0) : input.Text;
                string name = input.Placeholder ?? label;
                Add($"[{(input is Editor ? "editor" : "entry")}] {(name == null ? "" : name + ": ")}\"{shown}\"", input.Placeholder);
                return;
            case Switch s:
                Add($"[switch] {label}: {(s.IsToggled ? "on" : "off")}", null);
                return;
            case CheckBox c:
                Add($"[checkbox] {label}: {(c.IsChecked ? "on" : "off")}", null);
                return;
            case RadioButton r:
                Add($"[radio] {r.Content} {(r.IsChecked ? "(x)" : "( )")}", TextOf(r), () => r.IsChecked = true);
                return;
            case Picker p:
                string chosen = p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : "-";
                Add($"[picker] {p.Title ?? label}: {chosen} ({string.Join(" | ", p.Items)})", p.Title);
                return;
            case ActivityIndicator a:
                if (a.IsRunning) Add("[busy]", null);
                return;
            case ItemsView or ListView:
                WalkItems(element, depth, indent, controls);
                return;
            case RefreshView { IsRefreshing: true }:
                Add("[refreshing]", null);
                break;
        }
        foreach (var child in ((IElementController)element).LogicalChildren)
            Walk(child, depth, controls, ref label, inItem);
    }

    // A list shows each item through its template, as the renderer would build the row.
    void WalkItems(Element list, int depth, string indent, List<Control> controls)
    {
        var (source, template) = list switch
        {
            ListView lv => (lv.ItemsSource, lv.ItemTemplate),
            ItemsView iv => (iv.ItemsSource, iv.ItemTemplate),
            _ => (null, null),
        };
        var items = source?.Cast<object>().ToList() ?? new List<object>();
        controls.Add(new Control(list, $"{indent}[list] {items.Count} items", null, null));
        var views = _itemViews.GetOrCreateValue(list);
        foreach (var (item, index) in items.Select((item, index) => (item, index)))
        {
            if (!views.TryGetValue(item, out var view))
                views[item] = view = CreateItemView(list, item, template);
            if (!view.IsVisible)
                continue;
            string text = string.Join(" | ", Texts(view));
            Action select = list switch
            {
                SelectableItemsView sv when sv.SelectionMode != SelectionMode.None => () => sv.SelectedItem = item,
                ListView lv => () => lv.NotifyRowTapped(index, null), // selects the row and raises ItemTapped, as a tap does
                _ => null,
            };
            controls.Add(new Control(view, $"{indent}  - {text}", text, null, Select: select));
            string label = null;
            Walk(view, depth + 2, controls, ref label, true);
        }
    }

    static View CreateItemView(Element list, object item, DataTemplate template)
    {
        if (template is DataTemplateSelector selector)
            template = selector.SelectTemplate(item, list);
        var content = template?.CreateContent();
        var view = content switch
        {
            View v => v,
            ViewCell cell => cell.View,
            _ => new Label { Text = item?.ToString() },
        };
        var root = content as Element ?? view;
        root.BindingContext = item;
        if (list is ItemsView itemsView) itemsView.AddLogicalChild(root); // as the renderer adds each row
        else root.Parent = list;
        return view;
    }

    static IEnumerable<string> Texts(Element element)
    {
        if (element is VisualElement { IsVisible: false })
            yield break;
        string text = TextOf(element);
        if (!string.IsNullOrWhiteSpace(text))
            yield return text;
        foreach (var child in ((IElementController)element).LogicalChildren)
            foreach (var inner in Texts(child))
                yield return inner;
    }

    // The text a row shows for a label or radio button, on the screen and for Select alike.
    static string TextOf(Element element) => element switch
    {
        Label l => l.FormattedText?.ToString() ?? l.Text,
        RadioButton r => r.Content?.ToString(),
        _ => null,
    };

    static void TapRecognizers(IList<IGestureRecognizer> recognizers, View label)
    {
        foreach (var recognizer in recognizers.OfType<TapGestureRecognizer>())
            recognizer.SendTapped(label);
    }

    Page PageShown()
    {
        var main = Activity?.Application?.MainPage;
        return main?.Navigation.ModalStack.LastOrDefault() ?? (main is Shell shell ? shell.CurrentPage : main);
    }

    static string Describe(Page page) => page == null ? "(no page)" : $"{page.Title} ({page.GetType().Name})";

    static string Describe(AlertArguments alert) =>
        $"{alert.Title}: {alert.Message} [{string.Join(" / ", new[] { alert.Accept, alert.Cancel }.Where(b => b != null))}]";

    int AlertCount()
    {
        lock (_alerts)
            return _alerts.Count;
    }

    void Add(string kind, string text)
    {
        var item = new ShownItem(kind, text);
        lock (_shown)
            _shown.Add(item);
        ShownAdded?.Invoke(item);
    }

    void AfterWork(Exception error)
    {
        if (error != null)
            Add("error", error.ToString());
        var page = PageShown();
        if (page != _lastPage)
        {
            _lastPage = page;
            Add("page", Describe(page));
        }
    }

    void OnAlert(AlertArguments alert)
    {
        lock (_alerts)
            _alerts.Add(alert);
        Add("alert", Describe(alert));
    }

    void OnToast(string message) => Add("toast", message);

    void OnDevice(string text) => Add("device", text);
}
