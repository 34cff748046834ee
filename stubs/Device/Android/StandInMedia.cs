// Stand-in for the phone's video and audio files: a plain text format of the device's own, a header
// with the duration, one line per track and one line per timed sample. The stand-in camera and
// recorder write it; the stand-in media APIs read and write it.
namespace Stubs.Device;

public class StandInMedia
{
    private const string Magic = "LORNEZA-STANDIN-MEDIA";

    public record Track(string Mime, int Width, int Height);
    public record Sample(int Track, long TimeUs, int Flags, byte[] Data);

    public long DurationUs { get; set; }
    public List<Track> Tracks { get; } = new();
    public List<Sample> Samples { get; } = new();

    /// <summary>Reads a file, or throws IOException when it is missing or not a stand-in media file.</summary>
    public static StandInMedia Read(string path)
    {
        if (!File.Exists(path)) throw new IOException("No such file: " + path);
        var lines = File.ReadAllLines(path);
        if (lines.Length == 0 || !lines[0].StartsWith(Magic + " ")) throw new IOException("Not a playable media file: " + path);
        var media = new StandInMedia { DurationUs = long.Parse(lines[0][(Magic.Length + 1)..]) };
        foreach (var parts in lines.Skip(1).Select(l => l.Split(' ')))
        {
            if (parts[0] == "track") media.Tracks.Add(new Track(parts[1], int.Parse(parts[2]), int.Parse(parts[3])));
            else media.Samples.Add(new Sample(int.Parse(parts[1]), long.Parse(parts[2]), int.Parse(parts[3]), Convert.FromBase64String(parts[4])));
        }
        return media;
    }

    public void Write(string path)
    {
        var lines = new List<string> { $"{Magic} {DurationUs}" };
        lines.AddRange(Tracks.Select(t => $"track {t.Mime} {t.Width} {t.Height}"));
        lines.AddRange(Samples.Select(s => $"sample {s.Track} {s.TimeUs} {s.Flags} {Convert.ToBase64String(s.Data)}"));
        File.WriteAllLines(path, lines);
    }

    /// <summary>
    /// A recording of the given length: a sample every 100 ms on each track, video key frames every
    /// second; width 0 records sound only.
    /// </summary>
    public static StandInMedia Recording(TimeSpan length, int width, int height, int bytesPerSample)
    {
        var media = new StandInMedia { DurationUs = (long)length.TotalMicroseconds };
        if (width > 0) media.Tracks.Add(new Track("video/avc", width, height));
        media.Tracks.Add(new Track("audio/mp4a-latm", 0, 0));
        for (long t = 0; t <= media.DurationUs; t += 100_000)
            for (int track = 0; track < media.Tracks.Count; track++)
                media.Samples.Add(new Sample(track, t, media.Tracks[track].Width > 0 && t % 1_000_000 == 0 ? 1 : 0, new byte[bytesPerSample]));
        return media;
    }
}
