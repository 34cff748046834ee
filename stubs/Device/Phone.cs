// Stand-in for the phone that hosts LORNEZA: it gives MAUI's platform part (settings, secure storage,
// files, main thread) to the app, keeping its state in one folder.
using System.Reflection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Storage;

namespace Stubs.Device;

public static class Phone
{
    public static string Folder { get; private set; } = "";

    /// <summary>Where the phone is; null while it has no location fix.</summary>
    public static Microsoft.Maui.Devices.Sensors.Location? Location { get; set; }

    /// <summary>What the phone's other apps were asked to open ("map lat,lon", "browser url"), oldest first.</summary>
    public static List<string> Opened { get; } = new();

    /// <summary>Turns the phone on with its state in the given folder (a new one when omitted).</summary>
    public static void Start(string? folder = null)
    {
        Folder = Directory.CreateDirectory(folder ?? Path.Combine(Path.GetTempPath(), "lorneza-device-" + Guid.NewGuid().ToString("N"))).FullName;
        DispatcherProvider.SetCurrent(new DeviceDispatcher());
        typeof(MainThread).GetMethod("SetCustomImplementation", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!
            .Invoke(null, [(Func<bool>)(() => true), (Action<Action>)(action => action())]);
        var preferences = new DevicePreferences(Path.Combine(Folder, "preferences.json"));
        SetDefault(typeof(Preferences), "SetDefault", preferences);
        SetDefault(typeof(SecureStorage), "SetDefault", new DeviceSecureStorage(preferences));
        SetDefault(typeof(FileSystem), "SetCurrent", new DeviceFileSystem(Folder));
        SetDefault(typeof(Map), "SetDefault", new DeviceMap());
        SetDefault(typeof(Browser), "SetDefault", new DeviceBrowser());
        SetDefault(typeof(Geolocation), "SetDefault", new DeviceGeolocation());
    }

    /// <summary>The screen showing the window of the activity launched last.</summary>
    public static Screen Screen { get; internal set; } = null!;

    /// <summary>Android creating the application: its OnCreate runs.</summary>
    public static void Launch(MauiApplication application) => application.OnCreate();

    /// <summary>Android creating an activity: it becomes the current one and its OnCreate runs.</summary>
    public static void Launch(Android.App.Activity activity) => activity.PerformCreate();

    /// <summary>The person leaves the app for another (the window stops) or comes back to it (it resumes).</summary>
    public static void SendToBackground() => ((IWindow)Screen.Window).Stopped();

    public static void BringToForeground() => ((IWindow)Screen.Window).Resumed();

    /// <summary>Essentials keeps its implementation setters internal; the host calls them.</summary>
    internal static void SetDefault(Type essentials, string setter, object implementation)
        => essentials.GetMethod(setter, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!
            .Invoke(null, [implementation]);
}
