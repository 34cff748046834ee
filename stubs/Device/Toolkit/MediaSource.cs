// Stand-in for CommunityToolkit.Maui's MediaSource (the toolkit is not served by the package registry):
// the source of a video a MediaElement plays.
namespace CommunityToolkit.Maui.Views;

public class MediaSource
{
}
