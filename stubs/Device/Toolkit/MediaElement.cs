// Stand-in for CommunityToolkit.Maui's MediaElement: a player of the device's stand-in videos that
// keeps its position in real time while playing.
using System.Diagnostics;
using Stubs.Device;

namespace CommunityToolkit.Maui.Views;

public class MediaElement : View
{
    private static readonly HttpClient Http = new();
    private MediaSource? _source;
    private TimeSpan _startPosition;
    private readonly Stopwatch _clock = new();

    /// <summary>
    /// These are plain properties here, so bindings and PropertyChanged never see them change,
    /// unlike the toolkit, where they are bindable properties.
    /// </summary>
    public bool ShouldAutoPlay { get; set; }
    public bool ShouldLoopPlayback { get; set; }
    public bool ShouldShowPlaybackControls { get; set; }
    public double Volume { get; set; } = 1;
    public Aspect Aspect { get; set; }
    public TimeSpan Duration { get; private set; }
    public bool IsPlaying => _clock.IsRunning;

    public event EventHandler? MediaOpened;
    public event EventHandler? MediaFailed;

    public MediaSource? Source
    {
        get => _source;
        set
        {
            _source = value;
            Stop();
            Duration = TimeSpan.Zero;
            if (value != null) _ = LoadAsync(value);
        }
    }

    /// <summary>Where playback stands; it stops at the end, or starts over when looping.</summary>
    public TimeSpan Position
    {
        get
        {
            var at = _startPosition + _clock.Elapsed;
            if (at < Duration || Duration == TimeSpan.Zero) return at;
            if (ShouldLoopPlayback && _clock.IsRunning) return TimeSpan.FromTicks(at.Ticks % Duration.Ticks);
            return Duration;
        }
    }

    public void Play() => _clock.Start();

    public void Pause()
    {
        _startPosition = Position;
        _clock.Reset();
    }

    public void Stop()
    {
        _startPosition = TimeSpan.Zero;
        _clock.Reset();
    }

    public Task SeekTo(TimeSpan position, CancellationToken token = default)
    {
        _startPosition = position < TimeSpan.Zero ? TimeSpan.Zero : Duration > TimeSpan.Zero && position > Duration ? Duration : position;
        if (_clock.IsRunning) _clock.Restart();
        else _clock.Reset();
        return Task.CompletedTask;
    }

    private async Task LoadAsync(MediaSource source)
    {
        try
        {
            var path = source.Path;
            if (path.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N"));
                await File.WriteAllBytesAsync(path, await Http.GetByteArrayAsync(source.Path));
            }
            var media = StandInMedia.Read(path);
            if (!ReferenceEquals(source, _source)) return;
            Duration = TimeSpan.FromMicroseconds(media.DurationUs);
            MediaOpened?.Invoke(this, EventArgs.Empty);
            if (ShouldAutoPlay) Play();
        }
        catch (Exception)
        {
            if (ReferenceEquals(source, _source)) MediaFailed?.Invoke(this, EventArgs.Empty);
        }
    }
}
