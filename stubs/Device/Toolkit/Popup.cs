// Stand-in for CommunityToolkit.Maui's Popup: content shown over the page until it is closed.
using Microsoft.Maui.Controls;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]

namespace CommunityToolkit.Maui.Views;

public class Popup : ContentView
{
    /// <summary>The popups on the screen, last on top.</summary>
    internal static List<Popup> Shown { get; } = new();

    public Size Size { get; set; }
    public Color? Color { get; set; }
    public bool CanBeDismissedByTappingOutsideOfPopup { get; set; } = true;

    public event EventHandler? Opened;

    internal void Open(Page page)
    {
        Parent = page;
        lock (Shown) Shown.Add(this);
        Opened?.Invoke(this, EventArgs.Empty);
    }

    public void Close()
    {
        lock (Shown) Shown.Remove(this);
    }
}

public static class PopupExtensions
{
    public static void ShowPopup(this Page page, Popup popup) => popup.Open(page);
}
