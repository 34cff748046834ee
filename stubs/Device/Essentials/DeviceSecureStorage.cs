// Stand-in for the phone's SecureStorage: secrets kept in the device's preferences under their own name.
using Microsoft.Maui.Storage;

namespace Stubs.Device;

public class DeviceSecureStorage(IPreferences store) : ISecureStorage
{
    private const string Shared = "secure";

    public Task<string?> GetAsync(string key) => Task.FromResult(store.Get<string?>(key, null, Shared));

    public Task SetAsync(string key, string value)
    {
        store.Set(key, value, Shared);
        return Task.CompletedTask;
    }

    public bool Remove(string key)
    {
        bool had = store.ContainsKey(key, Shared);
        store.Remove(key, Shared);
        return had;
    }

    public void RemoveAll() => store.Clear(Shared);
}
