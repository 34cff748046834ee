// Stand-ins for the phone's maps app, browser and location fix: the apps record what they were asked
// to open (the screen shows it), and the location is the one the person or a test sets.
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices.Sensors;

namespace Stubs.Device;

public class DeviceMap : IMap
{
    public Task OpenAsync(double latitude, double longitude, MapLaunchOptions options)
    {
        Phone.Opened.Add($"map {latitude},{longitude}");
        return Task.CompletedTask;
    }

    public Task OpenAsync(Placemark placemark, MapLaunchOptions options)
    {
        Phone.Opened.Add($"map {placemark.Thoroughfare} {placemark.Locality}".TrimEnd());
        return Task.CompletedTask;
    }

    public async Task<bool> TryOpenAsync(double latitude, double longitude, MapLaunchOptions options)
    {
        await OpenAsync(latitude, longitude, options);
        // This always returns true, while MAUI returns false when no maps app can open the
        // location.
        return true;
    }

    public async Task<bool> TryOpenAsync(Placemark placemark, MapLaunchOptions options)
    {
        await OpenAsync(placemark, options);
        return true;
    }
}

public class DeviceBrowser : IBrowser
{
    public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options)
    {
        Phone.Opened.Add($"browser {uri}");
        return Task.FromResult(true);
    }
}

public class DeviceGeolocation : IGeolocation
{
    public bool IsListeningForeground => false;
    public bool IsEnabled => true;

    public event EventHandler<GeolocationLocationChangedEventArgs>? LocationChanged { add { } remove { } }
    public event EventHandler<GeolocationListeningFailedEventArgs>? ListeningFailed { add { } remove { } }

    public Task<Location?> GetLastKnownLocationAsync() => Task.FromResult(Phone.Location);

    /// <summary>
    /// The request's accuracy and the token are ignored; this returns the same Phone.Location as
    /// GetLastKnownLocationAsync.
    /// </summary>
    public Task<Location?> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) => Task.FromResult(Phone.Location);

    public Task<bool> StartListeningForegroundAsync(GeolocationListeningRequest request) => Task.FromResult(false);

    public void StopListeningForeground() { }
}
