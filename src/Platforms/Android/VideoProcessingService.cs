using Android.Media;
using Android.Graphics;
using Java.Nio;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using System;
using System.IO;
using System.Threading.Tasks;
using LORNEZA.Helpers;

namespace LORNEZA.Platforms.Android
{
    /// <summary>
    /// Native Android video processor that:
    /// • Trims videos >60s WITHOUT re-encoding (preserves original quality)
    /// • Extracts high-quality thumbnails
    /// </summary>
    public class VideoProcessingService : IVideoProcessingService
    {
        /// <summary>
        /// 60,000 ms; the trim compares sample times in microseconds, so this becomes 60,000,000
        /// µs.
        /// </summary>
        private const long MaxDurationMs = 60_000;

        public async Task<(string VideoPath, string ThumbPath)> ProcessAsync(string inputPath)
        {
            // Only a missing input throws. A failure in duration reading or trimming falls back to
            // the untrimmed input.
            if (!System.IO.File.Exists(inputPath))
                throw new FileNotFoundException("Input video not found.", inputPath);

            var thumbPath = System.IO.Path.Combine(FileSystem.CacheDirectory, $"thumb_{Guid.NewGuid()}.jpg");
            // Stays the input path unless a trim succeeds, so the returned path may be the
            // caller's own file.
            string outputVideo = inputPath;

            try
            {
                var durationMs = GetDurationMs(inputPath);

                if (durationMs > MaxDurationMs)
                {
                    var trimmed = System.IO.Path.Combine(FileSystem.CacheDirectory, $"video_{Guid.NewGuid()}.mp4");

                    var success = await Task.Run(() => TrimVideo(inputPath, trimmed, MaxDurationMs));

                    if (success)
                        outputVideo = trimmed;
                }
            }
            catch (Exception)
            {
                // swallow and fall back to original input (defensive for real-world devices)
            }

            // Runs even when trimming fails, on whichever file is returned.
            await Task.Run(() => ExtractThumbnail(outputVideo, thumbPath));

            return (outputVideo, thumbPath);
        }

        private static long GetDurationMs(string videoPath)
        {
            var mmr = new MediaMetadataRetriever();
            string? dur;
            try
            {
                mmr.SetDataSource(videoPath);
                dur = mmr.ExtractMetadata(MetadataKey.Duration);
            }
            finally
            {
                mmr.Release();
            }

            // Missing duration metadata gives 0, which never triggers a trim.
            if (dur == null) return 0;
            return long.Parse(dur);
        }

        /// <summary>
        /// Uses MediaMuxer to copy only the first maxDurationMs of the input to output,
        /// without re-encoding. This preserves original video/audio quality and bitrate.
        /// Returns true on success, false on failure (so caller can fall back).
        /// </summary>
        private static bool TrimVideo(string inputPath, string outputPath, long maxDurationMs)
        {
            // Returns false instead of throwing; the caller then keeps the original file.
            MediaExtractor? extractor = null;
            MediaMuxer? muxer = null;
            try
            {
                if (System.IO.File.Exists(outputPath))
                    System.IO.File.Delete(outputPath);

                extractor = new MediaExtractor();
                extractor.SetDataSource(inputPath);

                muxer = new MediaMuxer(outputPath, MuxerOutputType.Mpeg4);

                int trackCount = extractor.TrackCount;
                int[] muxerTrackIndices = new int[trackCount];

                // Add all tracks from extractor -> muxer
                for (int i = 0; i < trackCount; i++)
                {
                    var format = extractor.GetTrackFormat(i);
                    muxerTrackIndices[i] = muxer.AddTrack(format);
                    extractor.SelectTrack(i);
                }

                // The muxer accepts samples only after Start, and tracks can be added only before
                // it.
                muxer.Start();

                long maxDurationUs = maxDurationMs * 1000L; // micro-seconds

                var bufferInfo = new MediaCodec.BufferInfo();
                // Each sample must fit in this 1 MiB buffer.
                var buffer = ByteBuffer.Allocate(1024 * 1024);

                // Start from the beginning of the file
                extractor.SeekTo(0, MediaExtractorSeekTo.ClosestSync);

                // Samples are copied as they are, with no decode or encode. Copying stops at the
                // first sample past the limit, whatever its track.
                while (true)
                {
                    // IMPORTANT: fill these per-sample (not outside the loop)
                    bufferInfo.Offset = 0;
                    bufferInfo.Size = extractor.ReadSampleData(buffer, 0);
                    if (bufferInfo.Size < 0)
                        break; // EOS

                    long sampleTimeUs = extractor.SampleTime;

                    // Stop copying once we hit our max duration
                    if (sampleTimeUs > maxDurationUs)
                        break;

                    bufferInfo.PresentationTimeUs = sampleTimeUs;
                    bufferInfo.Flags = (MediaCodecBufferFlags)extractor.SampleFlags;

                    int trackIndex = extractor.SampleTrackIndex;
                    muxer.WriteSampleData(muxerTrackIndices[trackIndex], buffer, bufferInfo);

                    extractor.Advance();
                }

                muxer.Stop();
                muxer.Release();
                extractor.Release();

                return true;
            }
            catch (Exception)
            {
                // Release both first, so the output file is closed, then clean up the
                // partially-written file so we don't leave unusable output
                try { muxer?.Release(); } catch { }
                try { extractor?.Release(); } catch { }
                try
                {
                    if (System.IO.File.Exists(outputPath))
                        System.IO.File.Delete(outputPath);
                }
                catch { }
                return false;
            }
        }

        private static void ExtractThumbnail(string videoPath, string thumbPath)
        {
            try
            {
                var mmr = new MediaMetadataRetriever();
                Bitmap? bitmap;
                try
                {
                    mmr.SetDataSource(videoPath);

                    // Try a frame a little into the video for a nicer thumbnail
                    bitmap = mmr.GetFrameAtTime(2_000_000, Option.ClosestSync)
                          ?? mmr.GetFrameAtTime(0, Option.ClosestSync); // Fallback to first frame
                }
                finally
                {
                    mmr.Release();
                }

                if (bitmap == null)
                {
                    // Fallback: write a minimal placeholder JPEG bytes array
                    WritePlaceholder(thumbPath);
                    return;
                }

                // Resize to max 640px width to reduce app workload
                int width = bitmap.Width;
                int height = bitmap.Height;

                // Scales down only and keeps the aspect ratio. Example: 1920×1080 becomes
                // 640×(1080 × 640/1920) = 640×360.
                if (width > 640)
                {
                    height = (int)(height * (640.0 / width));
                    width = 640;
                    bitmap = Bitmap.CreateScaledBitmap(bitmap, width, height, true);
                }

                using (var stream = System.IO.File.Create(thumbPath))
                {
                    bitmap.Compress(Bitmap.CompressFormat.Jpeg, 80, stream);
                    bitmap.Recycle();
                }
            }
            catch (Exception)
            {
                // Any failure still leaves a placeholder file at thumbPath for the caller.
                WritePlaceholder(thumbPath);
            }
        }

        private static void WritePlaceholder(string path)
        {
            System.IO.File.WriteAllBytes(path, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 }); // placeholder
        }
    }
}
