// Stand-ins for the Android application-model types that LORNEZA's Android code calls: activities,
// intents, content URIs and the media store's capture action.
using Android.Content;
using Android.OS;
using Stubs.Device;

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1 }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string? Theme { get; set; }
        public bool MainLauncher { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ApplicationAttribute : Attribute { }

    public class Activity
    {
        public ContentResolver ContentResolver { get; } = new();

        protected virtual void OnCreate(Bundle? savedInstanceState) { }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent? data) { }

        /// <summary>Android creating the activity: it becomes the current one, then OnCreate runs.</summary>
        internal void PerformCreate()
        {
            global::Platform.CurrentActivity = this;
            OnCreate(null);
        }

        /// <summary>Starts another activity; the phone's only one here is the camera.</summary>
        public void StartActivityForResult(Intent intent, int requestCode)
        {
            if (intent.Action != Android.Provider.MediaStore.ActionVideoCapture)
                throw new InvalidOperationException("No activity handles " + intent.Action);
            var video = Camera.Capture(intent);
            OnActivityResult(requestCode, video == null ? Result.Canceled : Result.Ok, video == null ? null : new Intent { Data = video });
        }
    }
}

namespace Android.Content
{
    public class Intent(string? action = null)
    {
        private readonly Dictionary<string, long> _extras = new();

        public string? Action { get; } = action;
        public Android.Net.Uri? Data { get; set; }

        public Intent PutExtra(string name, int value) { _extras[name] = value; return this; }
        public Intent PutExtra(string name, long value) { _extras[name] = value; return this; }

        public long GetLongExtra(string name, long defaultValue) => _extras.GetValueOrDefault(name, defaultValue);
    }

    public class ContentResolver
    {
        /// <summary>Opens a content URI of the device's media store.</summary>
        public Stream? OpenInputStream(Android.Net.Uri uri) => File.Exists(uri.Path) ? File.OpenRead(uri.Path) : null;
    }
}

namespace Android.Net
{
    public class Uri(string path)
    {
        public string Path { get; } = path;
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public const string ActionVideoCapture = "android.media.action.VIDEO_CAPTURE";
        public const string ExtraVideoQuality = "android.intent.extra.videoQuality";
        public const string ExtraDurationLimit = "android.intent.extra.durationLimit";
        public const string ExtraSizeLimit = "android.intent.extra.sizeLimit";
    }
}

/// <summary>
/// The Android-only part of Essentials' Platform: the activity on screen. Essentials' reference build
/// declares an empty Microsoft.Maui.ApplicationModel.Platform, so this one stands in the global
/// namespace, where the app's `Platform.CurrentActivity` finds it first.
/// </summary>
public static class Platform
{
    public static Android.App.Activity? CurrentActivity { get; internal set; }
}
