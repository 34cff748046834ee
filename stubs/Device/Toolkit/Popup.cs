// Stand-in for CommunityToolkit.Maui's Popup: content shown over the page until it is closed.
using Microsoft.Maui.Controls;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]

namespace CommunityToolkit.Maui.Views;

public class Popup : ContentView
{
    /// <summary>The popups on the screen, last on top.</summary>
    internal static List<Popup> Shown { get; } = new();

    private TaskCompletionSource<object?>? _closed;

    public Size Size { get; set; }
    public Color? Color { get; set; }
    public bool CanBeDismissedByTappingOutsideOfPopup { get; set; } = true;

    public event EventHandler? Opened;
    public event EventHandler? Closed;

    internal Task<object?> Open(Page page)
    {
        Parent = page;
        _closed = new TaskCompletionSource<object?>();
        lock (Shown) Shown.Add(this);
        Opened?.Invoke(this, EventArgs.Empty);
        return _closed.Task;
    }

    public void Close(object? result = null)
    {
        lock (Shown)
            if (!Shown.Remove(this)) return;
        Closed?.Invoke(this, EventArgs.Empty);
        _closed?.TrySetResult(result);
    }
}

public static class PopupExtensions
{
    public static void ShowPopup(this Page page, Popup popup) => _ = popup.Open(page);

    public static Task<object?> ShowPopupAsync(this Page page, Popup popup) => popup.Open(page);
}
