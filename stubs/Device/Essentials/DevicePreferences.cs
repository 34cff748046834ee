// Stand-in for the phone's Preferences: key/value settings kept in a JSON file of the device's folder.
using System.Text.Json;
using Microsoft.Maui.Storage;

namespace Stubs.Device;

public class DevicePreferences : IPreferences
{
    private readonly string _file;
    private readonly Dictionary<string, JsonElement> _values;

    public DevicePreferences(string file)
    {
        _file = file;
        _values = File.Exists(file)
            ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(file)) ?? new()
            : new();
    }

    private static string Key(string key, string? sharedName) => (sharedName ?? "") + "/" + key;

    public bool ContainsKey(string key, string? sharedName = null)
    {
        lock (_values) return _values.ContainsKey(Key(key, sharedName));
    }

    public void Remove(string key, string? sharedName = null)
    {
        lock (_values) { _values.Remove(Key(key, sharedName)); Save(); }
    }

    public void Clear(string? sharedName = null)
    {
        lock (_values)
        {
            foreach (var k in _values.Keys.Where(k => k.StartsWith((sharedName ?? "") + "/")).ToList())
                _values.Remove(k);
            Save();
        }
    }

    public void Set<T>(string key, T value, string? sharedName = null)
    {
        // Stores any JSON-serializable value, unlike MAUI's Preferences, which throws for types
        // outside its few supported primitive, string and date types.
        lock (_values) { _values[Key(key, sharedName)] = JsonSerializer.SerializeToElement(value); Save(); }
    }

    public T Get<T>(string key, T defaultValue, string? sharedName = null)
    {
        lock (_values)
            return _values.TryGetValue(Key(key, sharedName), out var v) ? v.Deserialize<T>()! : defaultValue;
    }

    private void Save() => File.WriteAllText(_file, JsonSerializer.Serialize(_values));
}
