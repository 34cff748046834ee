// Stand-in for the phone's screen and touch input: shows the app's top page (with any popup, dialog
// and app the phone opened) as text, gives each control a handle, and takes typed input. Tests make
// the same calls from C#, finding controls by what they show.
using System.Collections;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls.Internals;

namespace Stubs.Device;

/// <summary>An alert, action sheet or prompt waiting for the person's answer.</summary>
public class Dialog
{
    private readonly Action<string?> _answer;

    internal Dialog(string kind, string? title, string? message, IEnumerable<string?> buttons, Action<string?> answer)
    {
        Kind = kind;
        Title = title;
        Message = message;
        Buttons = buttons.Where(b => !string.IsNullOrEmpty(b)).Select(b => b!).ToList();
        _answer = answer;
    }

    public string Kind { get; }
    public string? Title { get; }
    public string? Message { get; }
    public List<string> Buttons { get; }

    /// <summary>Presses a button (or, for a prompt, enters the text and accepts); null dismisses it.</summary>
    public void Answer(string? choice) => _answer(choice);
}

public class Screen
{
    private static readonly PropertyInfo PlatformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)!;
    private static readonly MethodInfo FlushPendingActions = typeof(Page).GetMethod("FlushPendingActions", BindingFlags.Instance | BindingFlags.NonPublic)!;
    private static readonly MethodInfo SendTapped = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic)!;

    private readonly List<Element> _handles = new();
    private readonly Dictionary<(ItemsView, object), (View View, DataTemplate? Template)> _items = new();
    private int _openedShown;

    /// <summary>The controls of the last Render, in the order of their handles.</summary>
    public IReadOnlyList<Element> Handles => _handles;

    public Window Window { get; }

    /// <summary>The dialog waiting for an answer, if any.</summary>
    public Dialog? Dialog { get; private set; }

    public Screen(Window window)
    {
        Window = window;
        HookDialogs();
        window.DescendantAdded += (_, e) =>
        {
            Enable(e.Element as Page);
            if (e.Element is CarouselView carousel) Follow(carousel);
            // A new window page drops the window's dialog subscription: hook the screen in again.
            if (e.Element == window.Page) HookDialogs();
        };
    }

    /// <summary>Sends the window's alerts, action sheets and prompts to the screen.</summary>
    private void HookDialogs()
    {
        var manager = typeof(Window).GetProperty("AlertManager", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(Window)!;
        var subscriptionType = typeof(Window).Assembly.GetType("Microsoft.Maui.Controls.Platform.DelegateAlertSubscription")!;
        var fallbackType = subscriptionType.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)[0].GetParameters()[3].ParameterType;
        var noFallback = Expression.Lambda(fallbackType, Expression.Constant(null, fallbackType.GetGenericArguments()[0])).Compile();
        Func<Page, AlertArguments, Task<bool>> alert = (_, a) => Ask<bool>("alert", a.Title, a.Message, [a.Accept, a.Cancel], c => c == a.Accept);
        Func<Page, ActionSheetArguments, Task<string>> sheet = (_, a) => Ask<string>("choose", a.Title, null, [.. a.Buttons, a.Destruction, a.Cancel], c => c ?? a.Cancel);
        Func<Page, PromptArguments, Task<string>> prompt = (_, a) => Ask<string>("prompt", a.Title, a.Message, [a.Accept, a.Cancel], c => c == a.Cancel ? null! : c!);
        manager.GetType().GetField("_subscription", BindingFlags.Instance | BindingFlags.NonPublic)!
            .SetValue(manager, Activator.CreateInstance(subscriptionType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, [alert, sheet, prompt, noFallback], null));
    }

    private Task<T> Ask<T>(string kind, string? title, string? message, IEnumerable<string?> buttons, Func<string?, T> result)
    {
        var answered = new TaskCompletionSource<T>();
        Dialog = new Dialog(kind, title, message, buttons, choice =>
        {
            Dialog = null;
            answered.TrySetResult(result(choice));
        });
        return answered.Task;
    }

    /// <summary>Lets the page reach the screen's dialogs; alerts it asked for before then show now.</summary>
    private static void Enable(Page? page)
    {
        if (page == null || (bool)PlatformEnabled.GetValue(page)!) return;
        PlatformEnabled.SetValue(page, true);
        FlushPendingActions.Invoke(page, [null, EventArgs.Empty]);
    }

    /// <summary>The page on top: the last modal page, else the window's page (inside its NavigationPage).</summary>
    public Page CurrentPage
    {
        get
        {
            var page = Window.Navigation.ModalStack.LastOrDefault() ?? Window.Page!;
            while (page is NavigationPage nav && nav.CurrentPage != null) page = nav.CurrentPage;
            foreach (var p in Window.Navigation.ModalStack.Append(Window.Page).Append(page)) Enable(p);
            return page;
        }
    }

    /// <summary>The screen as text, each control with a [handle] to use in the commands.</summary>
    public string Render()
    {
        _handles.Clear();
        var page = CurrentPage;
        var text = new StringBuilder($"=== {(string.IsNullOrEmpty(page.Title) ? page.GetType().Name : page.Title)} ===\n");
        foreach (var item in page.ToolbarItems) text.AppendLine($"{Handle(item)} [{item.Text}]");
        RenderElement(page, 0, text);
        List<Popup> popups;
        lock (Popup.Shown) popups = Popup.Shown.ToList();
        foreach (var popup in popups)
        {
            text.AppendLine("--- popup ---");
            RenderElement(popup, 0, text);
        }
        if (Dialog is { } dialog)
        {
            text.AppendLine($"--- {dialog.Kind} ---");
            if (!string.IsNullOrEmpty(dialog.Title)) text.AppendLine(dialog.Title);
            if (!string.IsNullOrEmpty(dialog.Message)) text.AppendLine(dialog.Message);
            text.AppendLine(string.Join("  ", dialog.Buttons.Select(b => $"<{b}>")));
        }
        foreach (var opened in Phone.Opened.Skip(_openedShown)) text.AppendLine($"--- the phone opened: {opened} ---");
        _openedShown = Phone.Opened.Count;
        return text.ToString();
    }

    private string Handle(Element element)
    {
        _handles.Add(element);
        return $"[{_handles.Count}]";
    }

    private void RenderElement(Element element, int depth, StringBuilder text)
    {
        if (element is VisualElement { IsVisible: false }) return;
        string pad = new(' ', depth * 2);
        string? line = element switch
        {
            Label label => LabelText(label, text, pad),
            Button button => $"{Handle(button)} [{Describe(button)}]",
            ImageButton image => $"{Handle(image)} [{Describe(image)}]",
            Entry entry => $"{Handle(entry)} {entry.Placeholder}: {(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text)}_",
            Editor editor => $"{Handle(editor)} {editor.Placeholder}: {editor.Text}_",
            Switch toggle => $"{Handle(toggle)} ({(toggle.IsToggled ? "on" : "off")})",
            CheckBox box => $"{Handle(box)} [{(box.IsChecked ? "x" : " ")}]",
            Picker picker => $"{Handle(picker)} {picker.Title}: {picker.SelectedItem ?? "-"} ▾ ({string.Join(" | ", PickerItems(picker))})",
            Slider slider => $"{Handle(slider)} slider {slider.Value:0.##} ({slider.Minimum:0.##}..{slider.Maximum:0.##})",
            ProgressBar bar => $"progress {bar.Progress:P0}",
            ActivityIndicator busy => busy.IsRunning ? "(working…)" : null,
            Image image => image.Source is FileImageSource { File: var file } ? $"(image {file})" : image.Source is UriImageSource uri ? $"(image {uri.Uri})" : null,
            MediaElement video => $"(video {video.Source}: {(video.IsPlaying ? "playing" : "paused")} {video.Position:m\\:ss} / {video.Duration:m\\:ss})",
            _ => null,
        };
        if (element is View view and not (Label or Button or ImageButton) && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
            line = Handle(view) + (line == null ? " ▸" : " " + line);
        if (line != null) text.AppendLine(pad + line);
        if (element is Label or Button or InputView or Picker) return;
        int inner = line != null ? depth + 1 : depth;
        if (element is CarouselView carousel) RenderCarousel(carousel, inner, text);
        else if (element is ItemsView items) RenderItems(items, inner, text);
        else foreach (var child in ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>()) RenderElement(child, inner, text);
    }

    private string? LabelText(Label label, StringBuilder text, string pad)
    {
        if (label.FormattedText is not { } formatted) return string.IsNullOrEmpty(label.Text) && !label.GestureRecognizers.Any() ? null
            : (label.GestureRecognizers.Any() ? Handle(label) + " " : "") + label.Text;
        var line = new StringBuilder(label.GestureRecognizers.Any() ? Handle(label) + " " : "");
        foreach (var span in formatted.Spans)
            line.Append(span.GestureRecognizers.OfType<TapGestureRecognizer>().Any() ? $"{Handle(span)} {span.Text}" : span.Text);
        return line.ToString();
    }

    private static IEnumerable<string> PickerItems(Picker picker)
        => picker.ItemsSource is IList source ? source.Cast<object>().Select(o => o?.ToString() ?? "") : picker.Items;

    private void RenderItems(ItemsView items, int depth, StringBuilder text)
    {
        var list = items.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
        if (list.Count == 0)
        {
            if (items.EmptyView is View empty) RenderElement(empty, depth, text);
            else if (items.EmptyView != null) text.AppendLine(new string(' ', depth * 2) + items.EmptyView);
            return;
        }
        foreach (var item in list) RenderElement(Realize(items, item), depth, text);
    }

    /// <summary>
    /// What the platform does for a carousel: its current item follows its items and position, and
    /// the app's ScrollTo moves it (MAUI passes ScrollTo on only to a view with a handler).
    /// </summary>
    private static void Follow(CarouselView carousel)
    {
        carousel.Handler ??= new CarouselHandler();
        void Sync()
        {
            var list = carousel.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            var item = list.Count == 0 ? null : list[Math.Clamp(carousel.Position, 0, list.Count - 1)];
            if (!Equals(carousel.CurrentItem, item)) carousel.CurrentItem = item;
        }
        carousel.ScrollToRequested += (_, e) => carousel.Position = e.Index;
        carousel.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName is nameof(ItemsView.ItemsSource) or nameof(CarouselView.Position)) Sync();
        };
        Sync();
    }

    /// <summary>A carousel's platform side, with no platform view of its own.</summary>
    private class CarouselHandler() : Microsoft.Maui.Handlers.ViewHandler<IView, object>(new PropertyMapper<IView>())
    {
        protected override object CreatePlatformView() => new();
    }

    private void RenderCarousel(CarouselView carousel, int depth, StringBuilder text)
    {
        var list = carousel.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
        text.AppendLine($"{new string(' ', depth * 2)}{Handle(carousel)} item {(list.Count == 0 ? 0 : carousel.Position + 1)} of {list.Count} (swipe)");
        if (list.Count == 0)
        {
            if (carousel.EmptyView is View empty) RenderElement(empty, depth, text);
            return;
        }
        RenderElement(Realize(carousel, list[Math.Clamp(carousel.Position, 0, list.Count - 1)]), depth, text);
    }

    /// <summary>No handler realizes items here: the screen makes each item's view from the template.</summary>
    public View Realize(ItemsView items, object item)
    {
        if (_items.TryGetValue((items, item), out var made) && made.Template == items.ItemTemplate) return made.View;
        var template = items.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, items) : items.ItemTemplate;
        var view = template?.CreateContent() as View ?? new Label { Text = item.ToString() };
        view.Parent = items;
        view.BindingContext = item;
        _items[(items, item)] = (view, items.ItemTemplate);
        return view;
    }

    // ---------- input ----------

    private Element Find(int handle)
        => handle >= 1 && handle <= _handles.Count ? _handles[handle - 1] : throw new ArgumentException($"No control [{handle}] on the screen.");

    /// <summary>What a control shows: its text, its image, or the texts inside it.</summary>
    public static string Describe(Element element) => element switch
    {
        Label label => label.FormattedText?.ToString() ?? label.Text ?? "",
        Span span => span.Text ?? "",
        Button button => string.IsNullOrEmpty(button.Text) ? $"image {(button.ImageSource as FileImageSource)?.File}" : button.Text,
        ToolbarItem item => item.Text ?? "",
        ImageButton image => $"image {(image.Source as FileImageSource)?.File}",
        Image image => $"image {(image.Source as FileImageSource)?.File}",
        _ => string.Join(" ", ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>()
            .Where(c => c is not VisualElement { IsVisible: false }).Select(Describe).Where(s => s.Length > 0)),
    };

    public void Tap(int handle) => Tap(Find(handle));

    public void Tap(Element element)
    {
        switch (element)
        {
            case IButtonController button:
                button.SendClicked();
                break;
            case ToolbarItem item:
                ((IMenuItemController)item).Activate();
                break;
            case Span span:
                foreach (var tap in span.GestureRecognizers.OfType<TapGestureRecognizer>())
                    SendTapped.Invoke(tap, [(View)span.Parent.Parent, null]);
                break;
            case View view:
                foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
                    SendTapped.Invoke(tap, [view, null]);
                break;
        }
    }

    public void Type(int handle, string text) => Type(Find(handle), text);

    public static void Type(Element element, string text)
    {
        if (element is not InputView input) throw new ArgumentException("Not a text field.");
        input.Text = text;
        // Setting text here always sends Completed at once, as if the return key followed, while
        // on a phone an Entry raises Completed only when the person presses return.
        if (element is Entry entry) entry.SendCompleted();
    }

    public void Pick(int handle, string item) => Pick(Find(handle), item);

    public static void Pick(Element element, string item)
    {
        if (element is not Picker picker) throw new ArgumentException("Not a picker.");
        var items = PickerItems(picker).ToList();
        int index = items.IndexOf(item);
        picker.SelectedIndex = index >= 0 ? index : throw new ArgumentException($"No \"{item}\" in {string.Join(", ", items)}.");
    }

    public void Toggle(int handle) => Toggle(Find(handle));

    public static void Toggle(Element element)
    {
        if (element is Switch toggle) toggle.IsToggled = !toggle.IsToggled;
        else if (element is CheckBox box) box.IsChecked = !box.IsChecked;
        else throw new ArgumentException("Not a switch.");
    }

    public void Slide(int handle, double value) => Slide((Slider)Find(handle), value);

    /// <summary>Drags the slider's thumb to the value and lets go.</summary>
    public static void Slide(Slider slider, double value)
    {
        ((ISliderController)slider).SendDragStarted();
        slider.Value = value;
        ((ISliderController)slider).SendDragCompleted();
    }

    /// <summary>Swipes a carousel to the next item, or back to the one before.</summary>
    public void Swipe(int handle, bool back = false) => Swipe((CarouselView)Find(handle), back);

    public static void Swipe(CarouselView carousel, bool back = false)
    {
        int count = carousel.ItemsSource?.Cast<object>().Count() ?? 0;
        // The position stops at the first and last items, whereas MAUI's CarouselView, whose Loop
        // is true by default, would wrap round; Loop is not read here.
        carousel.Position = Math.Clamp(carousel.Position + (back ? -1 : 1), 0, Math.Max(0, count - 1));
    }

    /// <summary>The phone's back button: dismisses a dialog or popup, else the page handles it or is popped.</summary>
    public async Task Back()
    {
        if (Dialog is { } dialog)
        {
            dialog.Answer(null);
            return;
        }
        Popup? popup;
        lock (Popup.Shown) popup = Popup.Shown.LastOrDefault();
        if (popup != null)
        {
            popup.Close();
            return;
        }
        var page = CurrentPage;
        if (page.SendBackButtonPressed()) return;
        // With no modal page and a single page on the stack, the press does nothing here, whereas
        // Android's back button would leave the app.
        if (Window.Navigation.ModalStack.Count > 0) await Window.Navigation.PopModalAsync();
        else if (page.Navigation.NavigationStack.Count > 1) await page.Navigation.PopAsync();
    }

    /// <summary>
    /// Runs one typed command: tap N, type N text, pick N item, toggle N, slide N value, swipe N [back],
    /// back, answer [text], location LAT LON, camera SECONDS|cancel, background, foreground. Returns
    /// what went wrong, or null.
    /// </summary>
    public async Task<string?> Run(string line)
    {
        var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return null;
        int N() => int.Parse(words[1]);
        string Rest() => words.Length > 2 ? words[2] : "";
        try
        {
            switch (words[0])
            {
                case "tap": Tap(N()); break;
                case "type": Type(N(), Rest()); break;
                case "pick": Pick(N(), Rest()); break;
                case "toggle": Toggle(N()); break;
                case "slide": Slide(N(), double.Parse(Rest())); break;
                case "swipe": Swipe(N(), Rest() == "back"); break;
                case "back": await Back(); break;
                case "answer":
                    if (Dialog == null) return "No dialog is open.";
                    // "answer" alone accepts a prompt with its field empty; for other dialogs it dismisses.
                    Dialog.Answer(line.Trim().Length > 6 ? line.Trim()[7..] : Dialog.Kind == "prompt" ? "" : null);
                    break;
                case "location":
                    Phone.Location = new Microsoft.Maui.Devices.Sensors.Location(double.Parse(words[1]), double.Parse(Rest()));
                    break;
                case "background": Phone.SendToBackground(); break;
                case "foreground": Phone.BringToForeground(); break;
                case "camera":
                    if (words[1] == "cancel") Camera.CancelNext = true;
                    else Camera.NextRecordingSeconds = N();
                    break;
                default: return $"Unknown command \"{words[0]}\".";
            }
        }
        catch (Exception e) when (e is ArgumentException or FormatException or IndexOutOfRangeException or InvalidCastException)
        {
            return e.Message;
        }
        await Task.Delay(300);
        return null;
    }
}
