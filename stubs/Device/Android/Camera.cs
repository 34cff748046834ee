// Stand-in for the phone's camera app: asked to capture a video, it records one in the device's
// stand-in media format, or cancels when told to.
using Android.Content;
using Android.Provider;

namespace Stubs.Device;

public static class Camera
{
    /// <summary>How long the next recording runs before the person stops it; the duration limit cuts it short.</summary>
    public static int NextRecordingSeconds { get; set; } = 15;

    /// <summary>When set, the next capture is cancelled (the person backs out of the camera).</summary>
    public static bool CancelNext { get; set; }

    internal static Android.Net.Uri? Capture(Intent intent)
    {
        if (CancelNext)
        {
            CancelNext = false;
            return null;
        }
        long limit = intent.GetLongExtra(MediaStore.ExtraDurationLimit, 0);
        int seconds = limit > 0 ? (int)Math.Min(NextRecordingSeconds, limit) : NextRecordingSeconds;
        bool high = intent.GetLongExtra(MediaStore.ExtraVideoQuality, 1) == 1;
        var dir = Directory.CreateDirectory(Path.Combine(Phone.Folder, "DCIM")).FullName;
        var path = Path.Combine(dir, $"VID_{DateTime.UtcNow:yyyyMMdd_HHmmss}_{Guid.NewGuid():N}.mp4");
        WriteVideo(path, seconds, high);
        return new Android.Net.Uri(path);
    }

    /// <summary>Writes a video of the given length as the camera records it (1920×1080, or 640×360 in low quality).</summary>
    public static void WriteVideo(string path, int seconds, bool highQuality = true)
        => StandInMedia.Recording(TimeSpan.FromSeconds(seconds), highQuality ? 1920 : 640, highQuality ? 1080 : 360, highQuality ? 64 : 16).Write(path);
}
