/*
 * Makes a JPEG thumbnail for a video file on a background thread and caches it in a thumbs folder
 * under app data. It returns the thumbnail path, or null when the input is missing or any step
 * fails.
 */
using Android.Media;
using Android.Util;
using Android.Graphics;
using System;
using System.IO;
using System.Threading.Tasks;
using LORNEZA.Services;
using Microsoft.Maui.Storage;

namespace LORNEZA.Platforms.Android.Services
{
    public class VideoThumbnailService : LORNEZA.Services.IVideoThumbnailService
    {
        static string ThumbDir()
        {
            var dir = System.IO.Path.Combine(FileSystem.AppDataDirectory, "thumbs");
            Directory.CreateDirectory(dir);
            return dir;
        }

        public Task<string> GetThumbnailAsync(string videoPath)
        {
            return Task.Run(() =>
            {
                try
                {
                    if (string.IsNullOrWhiteSpace(videoPath) || !File.Exists(videoPath)) return null;

                    // The cache name joins the video's base name with its last-write time in
                    // ticks. An edited video therefore gets a new thumbnail, while an unchanged
                    // one reuses the cached file.
                    var outFile = $"{System.IO.Path.GetFileNameWithoutExtension(videoPath)}_{File.GetLastWriteTimeUtc(videoPath).Ticks}.jpg";
                    var outPath = System.IO.Path.Combine(ThumbDir(), outFile);
                    if (File.Exists(outPath)) return outPath;

                    // Requests a 480x270 frame; a null bitmap means no frame could be produced.
                    using var bmp = ThumbnailUtils.CreateVideoThumbnail(new Java.IO.File(videoPath), new global::Android.Util.Size(480, 270), null);
                    if (bmp == null) return null;
                    using var fs = new FileStream(outPath, FileMode.Create, FileAccess.Write);
                    bmp.Compress(Bitmap.CompressFormat.Jpeg, 85, fs);
                    return outPath;
                }
                catch (Exception)
                {
                    return null;
                }
            });
        }
    }
}
