using System.Text.RegularExpressions;
using Android.Runtime;
using LORNEZA.Platforms.Android;
using Stubs.Device;
using Stubs.Server;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LORNEZA.Tests;

/// <summary>
/// One backend stand-in on 127.0.0.1 for the whole run, with the app's hosts pointed at it, and the
/// phone stand-in turned on.
/// </summary>
public static class TestHost
{
    public static Store Store { get; } = new();
    public static string Url { get; }

    static TestHost()
    {
        // The phone keeps South Africa's time (UTC+2) while the server answers in UTC.
        Environment.SetEnvironmentVariable("TZ", "Africa/Johannesburg");
        TimeZoneInfo.ClearCachedData();
        var app = ServerApp.Build(["--urls", "http://127.0.0.1:0"], Store);
        app.StartAsync().GetAwaiter().GetResult();
        Url = app.Urls.First();
        Environment.SetEnvironmentVariable("LORNEZA_API_URL", Url);
        Environment.SetEnvironmentVariable("LORNEZA_CHAT_API_URL", Url);
        Environment.SetEnvironmentVariable("LORNEZA_NEARBY_URL", Url);
        Phone.Start();
    }

    /// <summary>Starts the host as the test assembly loads, before any test makes a service.</summary>
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Load() => _ = Url;

    public static User NewUser(string name = "Thandi", string surname = "Nkosi")
    {
        lock (Store)
        {
            var n = Store.NextId();
            return Store.AddUser(name, surname, $"{name.ToLower()}{n}@mail.example", $"+2782{n:D7}", "secret1");
        }
    }

    /// <summary>Starts the app as Android does, on a new phone unless told to keep the last one.</summary>
    public static Screen Launch(bool newPhone = true)
    {
        if (newPhone) Phone.Start();
        Phone.Launch(new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer));
        Phone.Launch(new MainActivity());
        return Phone.Screen;
    }

    /// <summary>Starts the app and logs the user in, as a person does, up to Home.</summary>
    public static async Task<Screen> LogIn(User user, bool newPhone = true)
    {
        var screen = Launch(newPhone);
        screen.Type("Email or Phone Number", user.Email);
        screen.Type("Password", user.Password);
        screen.Tap("Log In");
        await screen.WaitForPage<Home>();
        return screen;
    }

    /// <summary>A video of the given length the user uploaded, its file in the server's media store.</summary>
    public static Video AddVideo(User owner, int seconds, double latitude = 0, double longitude = 0, string caption = "", int minutesAgo = 0)
    {
        var file = Path.GetTempFileName();
        Camera.WriteVideo(file, seconds);
        var key = Guid.NewGuid().ToString("N");
        lock (Store)
        {
            Store.Media[key] = new MediaFile("video/mp4", File.ReadAllBytes(file));
            var video = new Video
            {
                Id = Store.NextId(), UsersId = owner.Id, VideoUrl = $"{Url}/media/{key}/clip.mp4", Title = caption, Caption = caption,
                Latitude = latitude, Longitude = longitude, UploadedAt = DateTime.UtcNow.AddMinutes(-minutesAgo)
            };
            Store.Videos.Add(video);
            return video;
        }
    }

    /// <summary>The code in the last message the server sent to this address.</summary>
    public static string LastCode(string to)
    {
        lock (Store) return Regex.Match(Store.Outbox.Last(m => m.To == to).Text, @"\d{6}").Value;
    }

    /// <summary>Holds the server still (every endpoint waits on its store) until disposed.</summary>
    public sealed class ServerPaused : IDisposable
    {
        private readonly ManualResetEventSlim _release = new();

        public ServerPaused()
        {
            var held = new ManualResetEventSlim();
            new Thread(() => { lock (Store) { held.Set(); _release.Wait(); } }).Start();
            held.Wait();
        }

        public void Dispose() => _release.Set();
    }

    /// <summary>Waits for a condition that background work makes true.</summary>
    public static async Task Until(Func<bool> condition, int seconds = 10)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.UtcNow > end) throw new TimeoutException("condition not met");
            await Task.Delay(20);
        }
    }
}
