using Stubs.Device;

namespace LORNEZA.Tests;

/// <summary>The tests' way of using the screen: controls found by what they show, and waits for the app.</summary>
public static class ScreenExtensions
{
    private static string Name(Element element) => element.AutomationId ?? element.StyleId;

    /// <summary>The first control whose own text, name or inner text is the given text (else contains it).</summary>
    public static Element Find(this Screen screen, string text)
    {
        screen.Render();
        return screen.Handles.FirstOrDefault(e => Screen.Describe(e) == text || Name(e) == text || (e is Entry en && en.Placeholder == text) || (e is Picker p && p.Title == text))
            ?? screen.Handles.FirstOrDefault(e => Screen.Describe(e).Contains(text))
            ?? throw new ArgumentException($"Nothing shows \"{text}\":\n{screen.Render()}");
    }

    /// <summary>The screen's controls of one kind (switches, sliders, carousels), in order.</summary>
    public static List<T> FindAll<T>(this Screen screen) where T : Element
    {
        screen.Render();
        return screen.Handles.OfType<T>().ToList();
    }

    /// <summary>The control showing the text inside the list item that shows the other text.</summary>
    public static Element Find(this Screen screen, string text, string inItemWith)
    {
        screen.Render();
        static bool InItem(Element e, string inItemWith)
        {
            for (var p = e.Parent; p != null; p = p.Parent)
                if (p is View { Parent: ItemsView } item) return Screen.Describe(item).Contains(inItemWith);
            return false;
        }
        return screen.Handles.FirstOrDefault(e => InItem(e, inItemWith) && Screen.Describe(e).Contains(text))
            ?? throw new ArgumentException($"No \"{text}\" beside \"{inItemWith}\":\n{screen.Render()}");
    }

    public static void Tap(this Screen screen, string text) => screen.Tap(screen.Find(text));

    public static void Type(this Screen screen, string field, string text) => Screen.Type(screen.Find(field), text);

    public static void Pick(this Screen screen, string picker, string item) => Screen.Pick(screen.Find(picker), item);

    /// <summary>Waits until the condition holds, for work the app finishes in the background.</summary>
    public static async Task Until(this Screen screen, Func<bool> condition, int seconds = 10)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.UtcNow > end) throw new TimeoutException($"The screen never got there:\n{screen.Render()}");
            await Task.Delay(20);
        }
    }

    /// <summary>Waits for a dialog to open.</summary>
    public static async Task<Dialog> WaitForDialog(this Screen screen)
    {
        await screen.Until(() => { _ = screen.CurrentPage; return screen.Dialog != null; });
        return screen.Dialog!;
    }

    /// <summary>Waits until the text shows on the screen.</summary>
    public static Task WaitForText(this Screen screen, string text) => screen.Until(() => screen.Render().Contains(text));

    /// <summary>Waits until a page of the type is on top.</summary>
    public static async Task<T> WaitForPage<T>(this Screen screen) where T : Page
    {
        await screen.Until(() => screen.CurrentPage is T);
        return (T)screen.CurrentPage;
    }
}
