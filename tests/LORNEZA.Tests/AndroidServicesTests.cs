/*
 * Exercises the Android platform services directly, outside the app's pages: audio recording and
 * playback, camera video capture, trimming with thumbnail extraction, and cached thumbnails. Media
 * files are written to unique paths in the cache directory and then read back with MediaRecorder
 * and MediaMetadataRetriever to check durations and frame sizes. Missing or unreadable files are
 * tried too, to pin down which exception or null each service gives.
 */
using Android.Media;
using LORNEZA.Platforms.Android;
using LORNEZA.Platforms.Android.Services;
using Microsoft.Maui.Storage;
using Stubs.Device;
using Xunit;

namespace LORNEZA.Tests;

public class AndroidServicesTests
{
    /// <summary>
    /// A new Guid per call keeps every test file apart, so no test reads another's output.
    /// </summary>
    private static string NewPath(string ext) => Path.Combine(FileSystem.CacheDirectory, Guid.NewGuid() + ext);

    /// <summary>
    /// Records a real sound of the given length, in milliseconds, so playback has a valid file.
    /// MediaRecorder requires the output file to be set before Prepare, and Prepare to come before
    /// Start.
    /// </summary>
    private static string RecordSound(int milliseconds)
    {
        var path = NewPath(".m4a");
        var recorder = new MediaRecorder();
        recorder.SetOutputFile(path);
        recorder.Prepare();
        recorder.Start();
        Thread.Sleep(milliseconds);
        recorder.Stop();
        recorder.Release();
        return path;
    }

    [Fact]
    public async Task Audio_recorder_stops_at_the_permission_check_and_plays_recordings()
    {
        var audio = new AndroidAudioRecorderService();
        // Without the microphone permission, StartRecordingAsync throws InvalidOperationException
        // and recording never begins.
        Assert.False(await audio.RequestMicrophonePermissionAsync());
        await Assert.ThrowsAsync<InvalidOperationException>(() => audio.StartRecordingAsync(NewPath(".m4a")));
        Assert.False(audio.IsRecording);

        var note = RecordSound(200);
        var playing = audio.PlayRecordingAsync(note);
        // IsPlaying is already true when PlayRecordingAsync returns its task, before that task is
        // awaited.
        Assert.True(audio.IsPlaying);
        await playing.WaitAsync(TimeSpan.FromSeconds(5));
        await TestHost.Until(() => !audio.IsPlaying);

        var longNote = NewPath(".m4a");
        // A one-minute recording is still playing when StopPlaybackAsync is called; the play task
        // must then finish within one second.
        StandInMedia.Recording(TimeSpan.FromMinutes(1), 0, 0, 8).Write(longNote);
        playing = audio.PlayRecordingAsync(longNote);
        await audio.StopPlaybackAsync();
        await playing.WaitAsync(TimeSpan.FromSeconds(1));
        Assert.False(audio.IsPlaying);

        await Assert.ThrowsAsync<ArgumentException>(() => audio.PlayRecordingAsync(NewPath(".m4a")));
        var notSound = NewPath(".m4a");
        File.WriteAllText(notSound, "text");
        // Assert.ThrowsAsync<Exception> passes only when exactly System.Exception is thrown, not
        // one of its subclasses.
        await Assert.ThrowsAsync<Exception>(() => audio.PlayRecordingAsync(notSound));
        Assert.False(audio.IsPlaying);
    }

    [Fact]
    public async Task Video_capture_returns_the_copied_camera_video_or_null_when_cancelled()
    {
        TestHost.Launch();
        var capture = new VideoCaptureService();

        Camera.NextRecordingSeconds = 90;
        // The camera produces 90 seconds, but a limit of 30 yields a 30000 ms video copied into
        // the cache directory.
        var result = await capture.RecordVideoAsync(30, 0).WaitAsync(TimeSpan.FromSeconds(5));
        Assert.StartsWith(FileSystem.CacheDirectory, result.FullPath);
        var retriever = new MediaMetadataRetriever();
        retriever.SetDataSource(result.FullPath);
        Assert.Equal("30000", retriever.ExtractMetadata(MetadataKey.Duration));
        Assert.Equal(640, retriever.GetFrameAtTime(0, Option.ClosestSync).Width);

        Camera.CancelNext = true;
        // A cancelled camera recording gives null instead of a file.
        Assert.Null(await capture.RecordVideoAsync(30).WaitAsync(TimeSpan.FromSeconds(5)));
    }

    [Fact]
    public async Task Video_processing_trims_past_a_minute_and_makes_a_thumbnail()
    {
        var processing = new VideoProcessingService();
        var longVideo = NewPath(".mp4");
        Camera.WriteVideo(longVideo, 75);

        // A 75-second video is trimmed to 60000 ms and written to a new path.
        var (video, thumb) = await processing.ProcessAsync(longVideo);
        Assert.NotEqual(longVideo, video);
        var retriever = new MediaMetadataRetriever();
        retriever.SetDataSource(video);
        Assert.Equal("60000", retriever.ExtractMetadata(MetadataKey.Duration));
        // The thumbnail file is read as ASCII text and checked for its 640x360 size.
        Assert.Contains("640x360", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(thumb)));

        var shortVideo = NewPath(".mp4");
        Camera.WriteVideo(shortVideo, 20);
        // A 20-second video is under a minute, so the same path comes back untouched.
        Assert.Equal(shortVideo, (await processing.ProcessAsync(shortVideo)).VideoPath);

        await Assert.ThrowsAsync<FileNotFoundException>(() => processing.ProcessAsync(NewPath(".mp4")));
    }

    [Fact]
    public async Task Thumbnails_are_made_once_and_reused()
    {
        var thumbnails = new VideoThumbnailService();
        var video = NewPath(".mp4");
        Camera.WriteVideo(video, 5);

        // The first call makes a 480x270 thumbnail.
        var first = await thumbnails.GetThumbnailAsync(video);
        Assert.Contains("480x270", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(first)));
        var written = File.GetLastWriteTimeUtc(first);
        Assert.Equal(first, await thumbnails.GetThumbnailAsync(video));
        // An unchanged write time shows the second call reused the file instead of making it
        // again.
        Assert.Equal(written, File.GetLastWriteTimeUtc(first));

        // A video file that does not exist gives null rather than an exception.
        Assert.Null(await thumbnails.GetThumbnailAsync(NewPath(".mp4")));
    }
}
