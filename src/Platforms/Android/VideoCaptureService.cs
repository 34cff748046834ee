using LORNEZA;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using System;
using System.IO;
using System.Threading.Tasks;

namespace LORNEZA.Platforms.Android
{
    /// <summary>
    /// Android implementation for launching the system video recorder and capturing the resulting video.
    /// Includes file copying, explicit flushing, and size validation to prevent 0KB video bugs.
    /// </summary>
    public class VideoCaptureService : IVideoCaptureService
    {
        /// <summary>
        /// Results from other activity requests carry a different code and are ignored.
        /// </summary>
        private const int REQUEST_CODE = 5001;
        private TaskCompletionSource<FileResult> _tcs;

        /// <summary>
        /// Points at this instance while a capture is pending; HandleResult clears it once the
        /// matching result arrives.
        /// </summary>
        public static VideoCaptureService Current { get; private set; }

        /// <summary>
        /// Launches the system camera to record a video and returns the captured file.
        /// </summary>
        /// <param name="maxSeconds">Maximum video duration in seconds.</param>
        /// <param name="quality">0 = Low quality, 1 = High quality.</param>
        public Task<FileResult> RecordVideoAsync(int maxSeconds, int quality = 1)
        {
            // Each call replaces the previous completion source; the returned task completes only
            // through HandleResult.
            _tcs = new TaskCompletionSource<FileResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            Current = this;

            var intent = new Intent(MediaStore.ActionVideoCapture);
            intent.PutExtra(MediaStore.ExtraVideoQuality, quality);
            intent.PutExtra(MediaStore.ExtraDurationLimit, maxSeconds);

            // The size cap is 30 × 1024 × 1024 = 31,457,280 bytes for low quality and 157,286,400
            // bytes for high quality.
            long maxSize = quality == 0 ? 30L * 1024 * 1024 : 150L * 1024 * 1024;
            intent.PutExtra(MediaStore.ExtraSizeLimit, maxSize);

            var activity = Platform.CurrentActivity
                ?? throw new InvalidOperationException("No current Activity.");

            activity.StartActivityForResult(intent, REQUEST_CODE);
            return _tcs.Task;
        }

        /// <summary>
        /// Handles the activity result returned by the camera.
        /// </summary>
        public void HandleResult(int requestCode, Result resultCode, Intent data)
        {
            if (requestCode != REQUEST_CODE)
                return;

            Current = null;

            // Cancel or a missing URI completes with null rather than an exception, so callers
            // must check for null.
            if (resultCode != Result.Ok || data?.Data == null)
            {
                _tcs?.TrySetResult(null);
                return;
            }

            // Perform file copy on background thread to avoid blocking UI
            Task.Run(() =>
            {
                try
                {
                    var uri = data.Data;
                    var resolver = Platform.CurrentActivity?.ContentResolver
                                   ?? throw new Exception("ContentResolver unavailable.");

                    // The content URI is copied to a uniquely named cache file, so callers get a
                    // plain file path that does not depend on the camera app's storage.
                    var outFile = Path.Combine(FileSystem.CacheDirectory, $"video_{Guid.NewGuid()}.mp4");

                    // Read from URI and write to internal cache directory
                    using (var input = resolver.OpenInputStream(uri)
                                     ?? throw new Exception("Cannot open video stream from URI."))
                    using (var output = System.IO.File.Create(outFile))
                    {
                        input.CopyTo(output);
                        // Flushed inside the using block so the size check below sees the full
                        // length.
                        output.Flush(); // ✅ Ensure data is written before validation
                    }

                    // ✅ Validate copied file size before signaling completion
                    var info = new FileInfo(outFile);
                    // An empty copy is reported as an exception instead of a FileResult.
                    if (!info.Exists || info.Length == 0)
                        throw new Exception("Copied file is empty or missing.");

                    _tcs?.TrySetResult(new FileResult(outFile));
                }
                catch (Exception ex)
                {
                    _tcs?.TrySetException(ex);
                }
            });
        }
    }
}
