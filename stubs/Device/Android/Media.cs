// Stand-ins for the Android media APIs that LORNEZA's Android services call (Android.Media),
// working on the device's stand-in media files.
using Android.Graphics;
using Java.Nio;
using Stubs.Device;

namespace Android.Media;

public enum AudioSource { Mic = 1 }
public enum OutputFormat { Mpeg4 = 2 }
public enum AudioEncoder { Aac = 3 }
public enum MetadataKey { Duration = 9 }
public enum Option { ClosestSync = 2 }
public enum MediaExtractorSeekTo { ClosestSync = 2 }
public enum MuxerOutputType { Mpeg4 = 0 }
public enum MediaError { Unknown = 1 }

[Flags]
public enum MediaExtractorSampleFlags { None = 0, Sync = 1 }

[Flags]
public enum MediaCodecBufferFlags { None = 0, KeyFrame = 1 }

public class MediaFormat(StandInMedia.Track track)
{
    internal StandInMedia.Track Track { get; } = track;
}

public class MediaCodec
{
    public class BufferInfo
    {
        public int Offset { get; set; }
        public int Size { get; set; }
        public long PresentationTimeUs { get; set; }
        public MediaCodecBufferFlags Flags { get; set; }
    }
}

/// <summary>Records sound from the device's microphone into a stand-in media file.</summary>
public class MediaRecorder
{
    private string? _output;
    private bool _prepared;
    private DateTime? _started;
    private int _bitRate = 128000;

    public void SetAudioSource(AudioSource source) { }
    public void SetOutputFormat(OutputFormat format) { }
    public void SetAudioEncoder(AudioEncoder encoder) { }
    public void SetAudioSamplingRate(int rate) { }
    public void SetAudioChannels(int channels) { }
    public void SetAudioEncodingBitRate(int bitRate) => _bitRate = bitRate;
    public void SetOutputFile(string path) => _output = path;

    public void Prepare()
    {
        if (_output == null) throw new InvalidOperationException("No output file set.");
        _prepared = true;
    }

    public void Start()
    {
        if (!_prepared) throw new InvalidOperationException("Start called before Prepare.");
        _started = DateTime.UtcNow;
    }

    public void Stop()
    {
        if (_started is not DateTime started) throw new InvalidOperationException("Stop called before Start.");
        StandInMedia.Recording(DateTime.UtcNow - started, 0, 0, _bitRate / 80).Write(_output!);
        _started = null;
    }

    /// <summary>
    /// Release here only drops a running recording and writes no file; unlike Android, the recorder
    /// can still be used afterwards.
    /// </summary>
    public void Release() => _started = null;
}

/// <summary>Plays a stand-in media file in real time.</summary>
public class MediaPlayer
{
    private string? _path;
    private StandInMedia? _media;
    private CancellationTokenSource? _playing;

    public event EventHandler? Completion;
    public event EventHandler<ErrorEventArgs>? Error;

    public class ErrorEventArgs : EventArgs
    {
        public MediaError What { get; init; }
    }

    public void SetDataSource(string path)
    {
        if (!File.Exists(path)) throw new IOException("No such file: " + path);
        _path = path;
    }

    public void Prepare()
    {
        if (_path == null) throw new InvalidOperationException("No data source.");
        try { _media = StandInMedia.Read(_path); }
        catch (IOException) { _media = null; }
    }

    public void Start()
    {
        var media = _media;
        var playing = _playing = new CancellationTokenSource();
        // Android delivers the player's events on its looper, after Start has returned; they come
        // no sooner than 50 ms here.
        var length = TimeSpan.FromMicroseconds(Math.Max(media?.DurationUs ?? 0, 50_000));
        _ = Task.Run(async () =>
        {
            try { await Task.Delay(media == null ? TimeSpan.FromMilliseconds(50) : length, playing.Token); }
            catch (TaskCanceledException) { return; }
            if (media == null) Error?.Invoke(this, new ErrorEventArgs { What = MediaError.Unknown });
            else Completion?.Invoke(this, EventArgs.Empty);
        });
    }

    public void Stop() => _playing?.Cancel();

    public void Release() => _playing?.Cancel();
}

/// <summary>Reads a stand-in media file's duration and frames.</summary>
public class MediaMetadataRetriever
{
    private StandInMedia? _media;

    public void SetDataSource(string path)
    {
        try { _media = StandInMedia.Read(path); }
        catch (IOException e) { throw new ArgumentException(e.Message, nameof(path)); }
    }

    /// <summary>
    /// The key is ignored. Android answers for each key, but this always gives the duration in
    /// milliseconds, such as "15000" for 15 000 000 µs.
    /// </summary>
    public string? ExtractMetadata(MetadataKey key) => _media == null ? null : (_media.DurationUs / 1000).ToString();

    /// <summary>The key frame nearest the time, or null when the file has no video.</summary>
    public Bitmap? GetFrameAtTime(long timeUs, Option option) => _media == null ? null : Frame(_media, timeUs);

    public void Release() => _media = null;

    internal static Bitmap? Frame(StandInMedia media, long timeUs)
    {
        var frame = media.Samples.Where(s => media.Tracks[s.Track].Width > 0 && (s.Flags & 1) != 0)
            .OrderBy(s => Math.Abs(s.TimeUs - timeUs)).FirstOrDefault();
        if (frame == null) return null;
        var track = media.Tracks[frame.Track];
        return new Bitmap(track.Width, track.Height);
    }
}

/// <summary>Reads the samples of a stand-in media file in time order, over the selected tracks.</summary>
public class MediaExtractor
{
    private StandInMedia _media = new();
    private readonly HashSet<int> _selected = new();
    private List<StandInMedia.Sample> _queue = new();
    private int _position;

    public void SetDataSource(string path) => _media = StandInMedia.Read(path);

    public int TrackCount => _media.Tracks.Count;

    public MediaFormat GetTrackFormat(int index) => new(_media.Tracks[index]);

    public void SelectTrack(int index)
    {
        _selected.Add(index);
        _queue = _media.Samples.Where(s => _selected.Contains(s.Track)).OrderBy(s => s.TimeUs).ThenBy(s => s.Track).ToList();
    }

    public void SeekTo(long timeUs, MediaExtractorSeekTo mode)
    {
        // The mode is ignored: this always lands on the last key frame at or before the time, or
        // on 0 when there is none, while Android's ClosestSync may pick a later key frame.
        var sync = _queue.Where(s => (s.Flags & 1) != 0 && s.TimeUs <= timeUs).Select(s => s.TimeUs).DefaultIfEmpty(0).Max();
        _position = _queue.FindIndex(s => s.TimeUs >= sync);
        if (_position < 0) _position = _queue.Count;
    }

    private StandInMedia.Sample? Current => _position < _queue.Count ? _queue[_position] : null;

    public int ReadSampleData(ByteBuffer buffer, int offset)
    {
        if (Current is not { } sample) return -1;
        buffer.Put(offset, sample.Data);
        return sample.Data.Length;
    }

    public long SampleTime => Current?.TimeUs ?? -1;

    public MediaExtractorSampleFlags SampleFlags => (MediaExtractorSampleFlags)(Current?.Flags ?? 0);

    public int SampleTrackIndex => Current?.Track ?? -1;

    public bool Advance() => ++_position < _queue.Count;

    public void Release() => _queue.Clear();
}

/// <summary>Writes samples into a new stand-in media file.</summary>
public class MediaMuxer(string path, MuxerOutputType format)
{
    private readonly StandInMedia _media = new();
    private bool _started;

    public int AddTrack(MediaFormat format)
    {
        if (_started) throw new InvalidOperationException("Tracks are added before Start.");
        _media.Tracks.Add(format.Track);
        return _media.Tracks.Count - 1;
    }

    public void Start() => _started = true;

    public void WriteSampleData(int trackIndex, ByteBuffer buffer, MediaCodec.BufferInfo info)
    {
        if (!_started) throw new InvalidOperationException("Samples are written after Start.");
        _media.Samples.Add(new StandInMedia.Sample(trackIndex, info.PresentationTimeUs, (int)info.Flags, buffer.Get(info.Offset, info.Size)));
        _media.DurationUs = Math.Max(_media.DurationUs, info.PresentationTimeUs);
    }

    public void Stop()
    {
        if (!_started) throw new InvalidOperationException("Stop called before Start.");
        _media.Write(path);
        _started = false;
    }

    public void Release() { }
}

public static class ThumbnailUtils
{
    /// <summary>A frame of the video scaled to fit the size; throws IOException for a file that is not a video.</summary>
    public static Bitmap? CreateVideoThumbnail(Java.IO.File file, Android.Util.Size size, Android.OS.CancellationSignal? signal)
    {
        var frame = MediaMetadataRetriever.Frame(StandInMedia.Read(file.AbsolutePath), 0)
            ?? throw new IOException("No video frame in " + file.AbsolutePath);
        double scale = Math.Min(1, Math.Min((double)size.Width / frame.Width, (double)size.Height / frame.Height));
        return Bitmap.CreateScaledBitmap(frame, (int)(frame.Width * scale), (int)(frame.Height * scale), true);
    }
}
