// Stand-in for the phone's FileSystem: the app's data and cache folders inside the device's folder.
using Microsoft.Maui.Storage;

namespace Stubs.Device;

public class DeviceFileSystem(string root) : IFileSystem
{
    public string CacheDirectory { get; } = Directory.CreateDirectory(Path.Combine(root, "cache")).FullName;

    public string AppDataDirectory { get; } = Directory.CreateDirectory(Path.Combine(root, "data")).FullName;

    public Task<Stream> OpenAppPackageFileAsync(string filename) => throw new FileNotFoundException(filename);

    public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(false);
}
