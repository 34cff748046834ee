// Stand-in for CommunityToolkit.Maui's MediaSource (the toolkit is not served by the package registry):
// the source of a video a MediaElement plays, a file path or a URL.
namespace CommunityToolkit.Maui.Views;

public class MediaSource
{
    public string Path { get; init; } = "";

    public static implicit operator MediaSource?(string? source) => source == null ? null : new MediaSource { Path = source };

    public override string ToString() => Path;
}
